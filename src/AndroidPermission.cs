/// <summary>
/// Android permissions by their Java name; AndroidUtil asks for "android.permission." + the name.
/// </summary>
public enum AndroidPermission
{
	WRITE_EXTERNAL_STORAGE,
}
