/*
 * Maps an integer type code to a CityObject or one of its subclasses, built either from a decoded
 * key/value table or from a binary stream. ListOfCityObjects uses that factory to read lists back.
 * It groups its objects by id when encoding to a dictionary or writing binary. It caches its
 * pipe-separated text form until SetDirty is called.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

public class CityObjectFactory {

	/// <summary>
	/// Type codes 0 to 10 each map to one class, and any other code returns null, so callers must
	/// check the result. The reader overload below must keep the same mapping.
	/// </summary>
	public static CityObject create(int type, int id, Dictionary<string, object> table) {
		if (type == 0) {
			return new CityObject(id, table);
		} else if (type == 1) {
			return new COHouse(id, table);
		} else if (type == 2) {
			return new COProduct(id, table);
		} else if (type == 3) {
			return new COJunk(id, table);
		} else if (type == 4) {
			return new COExpansion(id, table);
		} else if (type == 5) {
			return new COFarm(id, table);
		} else if (type == 6) {
			return new CODecoration(id, table);
		} else if (type == 7) {
			return new CORoad(id, table);
		} else if (type == 8) {
			return new COPopHouse(id, table);
		} else if (type == 9) {
			return new CODummy(id, table);
		} else if (type == 10) {
			return new COMarket(id, table);
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Each constructor reads its own fields from reader, interpreted by version. An unknown type
	/// returns null without reading anything.
	/// </summary>
	public static CityObject create(int type, int id, BinaryReader reader, ushort version) {
		if (type == 0) {
			return new CityObject(id, reader, version);
		} else if (type == 1) {
			return new COHouse(id, reader, version);
		} else if (type == 2) {
			return new COProduct(id, reader, version);
		} else if (type == 3) {
			return new COJunk(id, reader, version);
		} else if (type == 4) {
			return new COExpansion(id, reader, version);
		} else if (type == 5) {
			return new COFarm(id, reader, version);
		} else if (type == 6) {
			return new CODecoration(id, reader, version);
		} else if (type == 7) {
			return new CORoad(id, reader, version);
		} else if (type == 8) {
			return new COPopHouse(id, reader, version);
		} else if (type == 9) {
			return new CODummy(id, reader, version);
		} else if (type == 10) {
			return new COMarket(id, reader, version);
		} else {
			return null;
		}
	}
}

/* Список объектов */
[System.Serializable]
public class ListOfCityObjects {

	/// <summary>
	/// Starts true so the first ToGJCode call builds the cached text.
	/// </summary>
	private bool dirty = true;

	public List<CityObject> objs = new List<CityObject>();
	private StringBuilder sb = new StringBuilder();

	public ListOfCityObjects() {
	}

	/// <summary>
	/// Objects sharing an id go into one list under the id's decimal string, in objs order. For
	/// example, ids 5, 5, 7 give {"5": [a, b], "7": [c]}.
	/// </summary>
	public Dictionary<string, object> ToEncode() {
		Dictionary<string, object> container = new Dictionary<string, object>();
		foreach (CityObject o in objs) {
			string key = o.id.ToString();
			if (!container.ContainsKey(key)) {
				container.Add(key, new List<object>());
			}
			List<object> list = container[key] as List<object>;
			list.Add(o.ToEncode());
		}
		return container;
	}
	
	public void ToBinary(BinaryWriter writer) {
		// Сначала группируем объекты по id
		Dictionary<int, List<CityObject>> table_array = new Dictionary<int, List<CityObject>>();
		foreach (CityObject o in objs) {
			int id = o.id;
			List<CityObject> array;
			if (!table_array.TryGetValue(id, out array)) {
				array = new List<CityObject>();
				table_array.Add(id, array);
			}
			array.Add(o);
		}
		// Теперь записываем их в поток
		writer.Write((short)(table_array.Count));
		foreach (var pair in table_array) {
			writer.Write((int)pair.Key);
			List<CityObject> array = pair.Value;
			writer.Write((short)(array.Count));
			for (int i = 0, size = array.Count; i < size; i++) {
				array[i].ToBinary(writer);
			}
		}
	}
	
	/// <summary>
	/// Reads the layout ToBinary writes. The type is not stored in the stream, so the caller must
	/// pass the type the list was written with. Objects are appended to objs, not replacing
	/// existing ones.
	/// </summary>
	public void FromBinary(int type, BinaryReader reader, ushort version) {
		short i, n, j, m;
		n = reader.ReadInt16();
		for (i = 0; i < n; i++) {
			int id = reader.ReadInt32();
			m = reader.ReadInt16();
			for (j = 0; j < m; j++) {
				objs.Add(CityObjectFactory.create(type, id, reader, version));
			}
		}
	}
	
	public void ToGJCode(StringBuilder builder) {
		// The text is rebuilt only when dirty, so callers must call SetDirty after any change to
		// objs or to an object, or the old text is appended. Objects are joined by '|' and the
		// list ends with '#', so an empty list yields "#".
		if (dirty) {
			sb.Length = 0;
			bool first = true;
			foreach (CityObject o in objs) {
				if (!first) {
					sb.Append("|");
				}
				o.ToGJCode(sb);
				first = false;
			}
			sb.Append("#");
			dirty = false;
		}
		builder.Append(sb.ToString());
	}

	public void RefreshAvailabilityCache() {
		foreach (CityObject o in objs) {
			o.is_object_available = o.IsObjectAvailable();
		}
	}

	public void SetDirty() {
		dirty = true;
	}
}
