/*
 * Placeholder city object type with five GE types and no text. It writes nothing when serialized
 * and accepts any input when parsed.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

public class CODummy : CityObject {
	public CODummy() : base() {
		co_type = T_DUMMY;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		g_types.Add(16);
		g_types.Add(15);
		InitGETypes(g_types);
	}
	
	public CODummy(int id, Dictionary<string,object> table) : base(id, table) {
		co_type = T_DUMMY;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		g_types.Add(16);
		g_types.Add(15);
		InitGETypes(g_types);
	}
	
	public CODummy(int id, System.IO.BinaryReader reader, ushort version) : base(id, reader, version) {
		co_type = T_DUMMY;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		g_types.Add(16);
		g_types.Add(15);
		InitGETypes(g_types);
	}
	
	protected override void OnPreInit() {
		base.OnPreInit();
		// Assigned after base.OnPreInit, so it wins over anything that call sets.
		need_text = false;
	}
	
	/// <summary>
	/// Empty serialization, paired with FromObjGJCode returning true without reading s.
	/// </summary>
	public override void ToObjGJCode(StringBuilder sb) {}
	
	public override bool FromObjGJCode(string s, Player from) {
		return true;
	}
}
