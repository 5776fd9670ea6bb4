/*
 * Tracks whether one craft order is in progress and when it started, and saves that as a
 * dictionary, a binary record or caret-separated text. The constructors that read saved data fill
 * only orderId, the in-progress flag and start_time. They leave order null, so GetProdLeftTime
 * returns -1 and is_ready is false until the order field is assigned.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorteNia.Utilities;

/// <summary>
/// State of one craft order of a craft building: whether it is being made and since when.
/// </summary>
public class ProductionOrder
{
	public int orderId;
	public CityObjectOrder order;
	public bool order_is_in_progress;
	public int start_time;

	public ProductionOrder(CityObjectOrder order)
	{
		this.order = order;
		orderId = order.id;
	}

	public ProductionOrder(Dictionary<string, object> json)
	{
		orderId = json.GetInt("id");
		order_is_in_progress = json.GetInt("p") == 1;
		start_time = json.GetInt("st");
	}

	public ProductionOrder(BinaryReader reader, ushort version)
	{
		orderId = reader.ReadInt32();
		order_is_in_progress = reader.ReadByte() != 0;
		start_time = reader.ReadInt32();
	}

	public void Start()
	{
		order_is_in_progress = true;
		start_time = GJCommon.current_timestamp;
	}

	// Seconds left while in progress (0 or less when done), -1 when not in progress.
	public int GetProdLeftTime()
	{
		if (!order_is_in_progress || order == null) return -1;
		// Example: started at 1000 with order_time 300, the result is 50 at now 1250 and -100 at
		// 1400, which is_ready treats as done.
		return start_time + order.order_time - GJCommon.current_timestamp;
	}

	public bool is_ready
	{
		get { return order_is_in_progress && GetProdLeftTime() <= 0; }
	}

	public bool IsNeedToEncode()
	{
		return order_is_in_progress;
	}

	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d["id"] = orderId;
		if (order_is_in_progress) d["p"] = 1;
		d["st"] = start_time;
		return d;
	}

	public void ToBinary(BinaryWriter writer)
	{
		writer.Write(orderId);
		writer.Write((byte)(order_is_in_progress ? 1 : 0));
		writer.Write(start_time);
	}

	// "id^inprogress^start"
	public void ToObjGJCode(StringBuilder sb)
	{
		sb.Append(orderId).Append("^").Append(order_is_in_progress ? "1" : "0").Append("^").Append(start_time);
	}

	public void FromObjGJCode(string s)
	{
		// orderId is not read back from the text. Fewer than three fields leave the object
		// unchanged, and int.Parse throws on a non-numeric start.
		string[] p = s.Split('^');
		if (p.Length < 3) return;
		order_is_in_progress = p[1] == "1";
		start_time = int.Parse(p[2]);
	}
}
