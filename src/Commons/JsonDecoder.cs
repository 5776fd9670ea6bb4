namespace Commons
{
	// Base type of the game's JSON readers.
	public abstract class JsonDecoder
	{
		public abstract object Decode(string json);
	}
}
