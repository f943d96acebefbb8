namespace Resource{
	/// <summary>
	/// The phases of the update that the view shows. Update is the check, then the download.
	/// </summary>
	public enum UpdateState
	{
		Connecting,
		Uncompress,
		Update,
		UpdateEnd,
		LoadDll,
		LoadDll2,
		LoadDll3,
		LoadDll4,
		MainCSAwake,
		InitShader,
		WrapRegister,
		LuaStartMain,
		LuaRequireFirst,
		End,
	}
}
