namespace RenraRa.AllaBex.RwxDevice.Model.UI
{
	public class LayoutName
	{
	}

	public class HierarchyEntry
	{
	}

	public class LanguageDescription
	{
	}
}
