// Stand-in for the host program's COM interop assembly Interop.PMLWebReach, which the host ships
// and which can't be had here. It holds only what the store uses.
using System;

namespace Interop.PMLWebReach
{
	public enum SubscriptionRequestType
	{
		kCreateNew,
		kGetHandles,
		kRestore,
		kSaveRealtimeData,
		kSaveInstance,
		kDelete,
		kUpdateTime
	}

	public interface ISubscriptionStore
	{
		string[] getAllSubscriptionKeys();

		bool getSubscriptionInfo(
			string aKey, ref string savedInstance, ref DateTime savedTime, ref string theSubscriptionHandles, ref string theRealtimeData,
			SubscriptionRequestType subsType);

		string getSubscriptionInfoAsHTML(string aKey);
	}
}
