/// <summary>
/// What a SparkAuthenticatedEvent reports: a guest token was had, a user signed in (access token), or the user signed out.
/// </summary>
public enum SparkAuthType : byte
{
	Guest,
	Access,
	REMOVE_USER
}
