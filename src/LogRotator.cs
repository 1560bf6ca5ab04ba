/*
 * Keeps a 100-entry ring of flow log lines per tab name, plus one global ring shared by all tabs,
 * and mirrors each entry into Bugsnag tabs. LogFlow creates a collection for a tab name the first
 * time it is used. AddLog then writes both rings and publishes each entry with its slot key and
 * current index. Breadcrumbs and tab clears only advance the global ring.
 */
using SLua;
using System.Collections.Generic;
using UnityEngine;

[CustomLuaClass]
public static class LogRotator
{
	static Dictionary<string, TabLogCollection> m_tabLogs = new Dictionary<string, TabLogCollection>();

	public class TabLogCollection
	{
		/// <summary>
		/// Static, so entries from every tab and every breadcrumb interleave in one 100-slot global
		/// sequence.
		/// </summary>
		static int gIdx = 0;
		static string[] gLogs = new string[100];
		public const string gLabel = "__FLOWTracker__";

		public TabLogCollection(string tabName)
		{
			m_tabName = tabName;
			logs = new string[100];
			curIdx = 0;
		}

		public void AddLog(string type, string message)
		{
			// A null message is recorded as a key removal in both rings, but the null itself still
			// goes to the first Bugsnag call.
			if (message == null) {
				logs[curIdx] = string.Format("Removed Key ({0})", type);
				gLogs[gIdx] = string.Format("[{0}] Removed Key ({1})", m_tabName, type);
			} else {
				logs[curIdx] = string.Format("{0} - {1}", type, message);
				gLogs[gIdx] = string.Format("[{0}] {1} - {2}", m_tabName, type, message);
			}

			curIdx++; gIdx++;

			Bugsnag.AddToTab(m_tabName, type, message, BugsnagLogType.FullRecorded);
			// Keys use the already-incremented index, so the first entry is z_Logs_001 and the
			// hundredth is z_Logs_100.
			Bugsnag.AddToTab(m_tabName, string.Format("z_Logs_{1:D3}", m_tabName, curIdx), logs[curIdx-1], BugsnagLogType.OnlyRecorded);
			Bugsnag.AddToTab(m_tabName, "z_currentIdx", curIdx.ToString("D3"), BugsnagLogType.OnlyRecorded);

			Bugsnag.AddToTab(gLabel, string.Format("FLOW{0:D3}", gIdx), gLogs[gIdx-1], BugsnagLogType.None);
			Bugsnag.AddToTab(gLabel, "_currentIdx", gIdx.ToString("D3"), BugsnagLogType.None);


			// Wrapping happens after publishing, so index 100 is reported once before the next
			// entry overwrites slot 0.
			if (curIdx == 100) curIdx = 0;
			if (gIdx == 100) gIdx = 0;
		}

		public static void SetBreadcrumb(string context)
		{
			gIdx++;
			Bugsnag.LeaveBreadcrumb(context);

			Bugsnag.AddToTab(gLabel, string.Format("FLOW{0:D3}", gIdx), string.Format("LeaveBreadCrumb: {0}", context), BugsnagLogType.None);
			Bugsnag.AddToTab(gLabel, "_currentIdx", gIdx.ToString("D3"), BugsnagLogType.None);

			if (gIdx == 100) gIdx = 0;
		}

		public void ClearTab()
		{
			gLogs[gIdx++] = string.Format("{0} Is cleared", m_tabName);

			Bugsnag.AddToTab(gLabel, string.Format("FLOW{0:D3}", gIdx), gLogs[gIdx-1], BugsnagLogType.None);
			Bugsnag.AddToTab(gLabel, "_currentIdx", gIdx.ToString("D3"), BugsnagLogType.None);
			Bugsnag.ClearTab(m_tabName);

			if (gIdx == 100) gIdx = 0;
		}

		private string[] logs;
		private int curIdx;
		private string m_tabName;
	}

	public static void LogFlow(string tabName, string type, string message)
	{
		TabLogCollection logTab;
		if (m_tabLogs.TryGetValue(tabName, out logTab) == false) {
			logTab = new TabLogCollection(tabName);
			m_tabLogs[tabName] = logTab;
		}

		logTab.AddLog(type, message);
	}

	public static void LeaveBreadcrumb(string context)
	{
		Debug.LogFormat("LeaveBreadcrumb: {0}", context);
		TabLogCollection.SetBreadcrumb(context);
	}

	public static void ClearLogFlow(string tabName)
	{
		TabLogCollection logTab;
		if (m_tabLogs.TryGetValue(tabName, out logTab)) {
			// Removing the entry means the next LogFlow for this tab starts a new collection at
			// index 0.
			m_tabLogs.Remove(tabName);
			logTab.ClearTab();
		}
	}
}
