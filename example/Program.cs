// Does the host program's part: it creates the store, as the host does by the ProgId
// WebReach.ManagedSubscriptionStore, and calls it through ISubscriptionStore.
using System;
using Interop.PMLWebReach;
using static Interop.PMLWebReach.SubscriptionRequestType;

namespace WebReach.ManagedSubscriptionStore.Example
{
	class Program
	{
		static ISubscriptionStore store = new SubscriptionStore();

		// Prints the call with its answer and the ref values as the store leaves them.
		static void Call(SubscriptionRequestType type, string key, string instance, DateTime time, string handles, string data)
		{
			bool success = store.getSubscriptionInfo(key, ref instance, ref time, ref handles, ref data, type);
			Console.WriteLine("{0}({1}) -> {2}; instance: {3}; time: {4:s}; handles: {5}; data: {6}",
				type, key, success, instance, time, handles, data);
		}

		static void Main()
		{
			DateTime start = new DateTime(2026, 12, 13, 9, 0, 0);
			Call(kCreateNew, "pump", "<diagram name='pump'/>", start, "h1;h2", null);
			Call(kCreateNew, "tank", "tank level view", start, "h3", null);
			Call(kGetHandles, "pump", null, default, null, null);
			Call(kSaveRealtimeData, "pump", null, default, null, "<data pressure='4.2'/>");
			Call(kGetHandles, "pump", null, default, null, null);
			Call(kRestore, "pump", null, start.AddMinutes(5), null, null);
			Call(kSaveInstance, "pump", null, default, null, null);
			Call(kUpdateTime, "tank", null, start.AddMinutes(10), null, null);
			Console.WriteLine("keys: " + string.Join(", ", store.getAllSubscriptionKeys()));
			Console.Write(store.getSubscriptionInfoAsHTML("pump"));
			Console.Write(store.getSubscriptionInfoAsHTML("tank"));
			Call(kDelete, "tank", null, default, null, null);
			Console.WriteLine("keys: " + string.Join(", ", store.getAllSubscriptionKeys()));
			// A key that was never created: the store answers False.
			Call(kUpdateTime, "valve", null, start, null, null);
		}
	}
}
