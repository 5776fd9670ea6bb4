namespace AppServer
{
	// The `code` of the app server's answer envelope. NONE and SUCCESS are the same value: no error.
	public enum ResultCode
	{
		NONE = 0,
		SUCCESS = 0,
		LOGIN_FAILED = 10,
		AUTHENTICATION_FAILED = 11,
		SESSION_NOT_FOUND = 12,
		USER_NOT_REGISTERED = 13,
		PROFILE_NOT_FOUND = 14,
		SERVER_LOCKED = 20,
		INVALID_PAYMENT = 80,
		PAYMENT_ALREADY_VERIFIED = 81,
		PAYMENT_HAS_ERRORS = 82
	}
}
