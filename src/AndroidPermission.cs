/// <summary>
/// Android permissions by their Java name; AndroidUtil asks for "android.permission." + the name.
/// </summary>
public enum AndroidPermission
{
	READ_EXTERNAL_STORAGE,
	WRITE_EXTERNAL_STORAGE,
}
