// Stand-in for the game's Bugsnag error-reporting notifier: nothing is sent, it keeps what the notifier
// would send (metadata tabs and breadcrumbs) and offers it for reading.
using System.Collections.Generic;

public enum BugsnagLogType
{
	FullRecorded,
	OnlyRecorded,
	None,
}

public static class Bugsnag
{
	public static readonly Dictionary<string, Dictionary<string, string>> Tabs = new Dictionary<string, Dictionary<string, string>>();
	public static readonly List<string> Breadcrumbs = new List<string>();

	// A null value removes the key; the log type is taken and not acted on.
	public static void AddToTab(string tabName, string key, string value, BugsnagLogType type)
	{
		Dictionary<string, string> tab;
		if (Tabs.TryGetValue(tabName, out tab) == false) {
			tab = new Dictionary<string, string>();
			Tabs[tabName] = tab;
		}

		if (value == null) {
			tab.Remove(key);
		} else {
			tab[key] = value;
		}
	}

	public static void LeaveBreadcrumb(string message)
	{
		Breadcrumbs.Add(message);
	}

	public static void ClearTab(string tabName)
	{
		Tabs.Remove(tabName);
	}
}
