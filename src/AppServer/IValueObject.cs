using System.Collections.Generic;

namespace AppServer
{
	// A server list entry that fills itself from its decoded table (AbstractGetListTask).
	public interface IValueObject
	{
		void Init(Dictionary<string, object> dic);
	}
}
