namespace GGSupportNS
{
	// Game id in the support desk's knowledge base url (written as its number).
	public enum GameIdentificator
	{
		FableKingdom = 1
	}
}
