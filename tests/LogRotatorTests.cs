/*
 * Checks how LogRotator writes into Bugsnag.Tabs: each line goes into its tab's 100-slot ring of
 * z_Logs_NNN keys and, prefixed with the tab name, into a flow tracker tab whose _currentIdx names
 * its latest FLOW slot. The tests share that static tracker, so they compare against its index
 * rather than fixed slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// LogRotator's state is static: its tests stay in this one class, which runs them one at a time.
public class LogRotatorTests
{
	static Dictionary<string, string> Flow { get { return Bugsnag.Tabs[LogRotator.TabLogCollection.gLabel]; } }

	/// <summary>
	/// The entry the tracker's current index points at, which is the newest flow line.
	/// </summary>
	static string LastFlow()
	{
		return Flow["FLOW" + Flow["_currentIdx"]];
	}

	[Fact]
	public void LogFlowRecordsTheLineInItsTabAndTheFlowTracker()
	{
		LogRotator.LogFlow("Battle", "state", "start");
		Dictionary<string, string> tab = Bugsnag.Tabs["Battle"];
		Assert.Equal("start", tab["state"]);
		Assert.Equal("state - start", tab["z_Logs_001"]);
		Assert.Equal("001", tab["z_currentIdx"]);
		Assert.Equal("[Battle] state - start", LastFlow());

		// A null value deletes the key and logs the removal instead.
		LogRotator.LogFlow("Battle", "state", null);
		Assert.False(tab.ContainsKey("state"));
		Assert.Equal("Removed Key (state)", tab["z_Logs_002"]);
		Assert.Equal("[Battle] Removed Key (state)", LastFlow());

		for (int i = 3; i <= 101; i++) LogRotator.LogFlow("Battle", "n", i.ToString());
		Assert.Equal("n - 100", tab["z_Logs_100"]);
		Assert.Equal("n - 101", tab["z_Logs_001"]);
		Assert.Equal("001", tab["z_currentIdx"]);
		Assert.Equal("[Battle] n - 101", LastFlow());
	}

	[Fact]
	public void LeaveBreadcrumbPrintsLeavesAndTakesTheNextFlowSlot()
	{
		LogRotator.LogFlow("Town", "enter", "gate");
		int before = int.Parse(Flow["_currentIdx"]);
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try {
			LogRotator.LeaveBreadcrumb("open shop");
		} finally {
			Console.SetOut(console);
		}

		Assert.Equal("LeaveBreadcrumb: open shop", printed.ToString().Trim());
		Assert.Equal("open shop", Bugsnag.Breadcrumbs[Bugsnag.Breadcrumbs.Count - 1]);
		// The tracker index advances by one and wraps after 100, so 042 becomes 043 and 100
		// becomes 001.
		Assert.Equal((before % 100 + 1).ToString("D3"), Flow["_currentIdx"]);
		Assert.Equal("LeaveBreadCrumb: open shop", LastFlow());
	}

	[Fact]
	public void ClearLogFlowClearsTheTabAndStartsItsRingAgain()
	{
		LogRotator.LogFlow("Shop", "item", "sword");
		LogRotator.LogFlow("Shop", "item", "shield");
		LogRotator.ClearLogFlow("Shop");
		Assert.False(Bugsnag.Tabs.ContainsKey("Shop"));
		Assert.Equal("Shop Is cleared", LastFlow());

		LogRotator.LogFlow("Shop", "item", "bow");
		Assert.Equal("item - bow", Bugsnag.Tabs["Shop"]["z_Logs_001"]);
		Assert.Equal("001", Bugsnag.Tabs["Shop"]["z_currentIdx"]);

		string flowIdx = Flow["_currentIdx"];
		// Clearing an unknown tab writes nothing to the tracker.
		LogRotator.ClearLogFlow("NeverLogged");
		Assert.Equal(flowIdx, Flow["_currentIdx"]);
	}
}
