// Stand-in for GameAnalytics' Unity SDK (GA.API): it records the events instead of sending them.
using System.Collections.Generic;

namespace GA.API
{
	public static class API
	{
		/// <summary>Every event sent, as "Business id currency cents" or "Design id".</summary>
		public static readonly List<string> Sent = new List<string>();

		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount) { Sent.Add("Business " + eventName + " " + currency + " " + amount); }
		}

		public static class Design
		{
			public static void NewEvent(string eventName) { Sent.Add("Design " + eventName); }
		}
	}
}
