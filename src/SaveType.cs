/// <summary>
/// Why the player is saved. Bit LOCAL writes the save file at once, bit SERVER writes it in the background
/// (Player.SerializeAndSave); the higher bits only tell the reasons apart.
/// </summary>
public enum SaveType : byte
{
	LOCAL = 1,
	SERVER = 2,
	Initial_Save = LOCAL | 1 << 2,
	State_Save = LOCAL | 2 << 2,
	New_Version = LOCAL | 3 << 2,
	QUEST = LOCAL | 4 << 2,
	Bank = LOCAL | 5 << 2,
	FRIENDS = LOCAL | 6 << 2,
	Request = LOCAL | 7 << 2,
	player_wallet = LOCAL | 8 << 2,
	QUIET_WO_LOGO_START_LEADERBORDS = LOCAL | 9 << 2
}
