/*
 * Keeps subscriptions in memory in a COM-visible store, keyed by string. One lock guards the
 * hashtable. getSubscriptionInfo dispatches on the request type to create, read, update or delete
 * a Subscription, passing values in and out through ref parameters. getSubscriptionInfoAsHTML
 * renders one record as an HTML fragment.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using Interop.PMLWebReach;
using System.Text;
using System.Web;

namespace WebReach.ManagedSubscriptionStore
{
	// defines the GUID to the store
	[GuidAttribute("BFAEDC38-4D71-4a13-9BFD-F7341BA4A457")]
	[ProgId("WebReach.ManagedSubscriptionStore")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class SubscriptionStore : Interop.PMLWebReach.ISubscriptionStore
	{
		/// <summary>
		/// Every access to subscriptions happens inside a lock on this object, so concurrent COM
		/// callers see consistent entries.
		/// </summary>
		private object thisLock;
		private Hashtable subscriptions;

		public SubscriptionStore()
		{
			subscriptions = new Hashtable();
			thisLock = new object();
		}

		string[] ISubscriptionStore.getAllSubscriptionKeys()
		{
			string[] keys;
			lock (thisLock)
			{
				// Copying inside the lock gives a snapshot of the keys present at that moment.
				keys = new string[subscriptions.Keys.Count];
				subscriptions.Keys.CopyTo(keys, 0);
			}
			return keys;
		}

		bool ISubscriptionStore.getSubscriptionInfo(
			string aKey, ref string savedInstance, ref DateTime savedTime, ref string theSubscriptionHandles, ref string theRealtimeData,
			SubscriptionRequestType subsType)
		{
			bool success = true;
			try
			{
				lock (thisLock)
				{
					bool hasKey = subscriptions.ContainsKey(aKey);
					Subscription s = null;
					if (hasKey)
					{
						s = (Subscription)subscriptions[aKey];
					}
					// A freshly created entry has null RealtimeData, so hasData stays false until
					// a kSaveRealtimeData request stores some.
					bool hasData = hasKey && s.RealtimeData != null;

					switch (subsType)
					{
						case SubscriptionRequestType.kCreateNew:
							// Replaces any existing entry with the same key and leaves success
							// true.
							subscriptions[aKey] = new Subscription(aKey, savedInstance, savedTime, theSubscriptionHandles);
							break;
						case SubscriptionRequestType.kGetHandles:
							success = hasData;
							break;
						// Succeeds whenever the key exists, but only updates the access time and
						// returns data once data has been saved.
						case SubscriptionRequestType.kRestore:
							success = hasKey;
							if (hasData)
							{
								s.AccessTime = savedTime;
								theRealtimeData = s.RealtimeData;
							}
							break;
						case SubscriptionRequestType.kSaveRealtimeData:
							success = hasKey;
							if (hasKey)
							{
								s.RealtimeData = theRealtimeData;
							}
							break;
						case SubscriptionRequestType.kSaveInstance:
							success = hasKey;
							if (hasKey)
							{
								// Copies the stored values out through the ref parameters.
								savedInstance = s.SavedInstance;
								savedTime = s.AccessTime;
								theSubscriptionHandles = s.SubscriptionHandles;
							}
							break;
						case SubscriptionRequestType.kDelete:
							success = hasKey;
							if (hasKey)
							{
								subscriptions.Remove(aKey);
							}
							break;
						case SubscriptionRequestType.kUpdateTime:
							success = hasKey;
							if (hasKey)
							{
								s.AccessTime = savedTime;
							}
							break;
					}
				}
			}
			catch (Exception)
			{
				// Any exception, such as the one Hashtable throws for a null key, is reported as
				// false.
				success = false;
			}
			return success;
		}

		string ISubscriptionStore.getSubscriptionInfoAsHTML(string aKey)
		{
			lock (thisLock)
			{
				// The null check avoids Hashtable throwing; a null or unknown key yields an empty
				// string.
				if (aKey != null && subscriptions.ContainsKey(aKey))
				{
					return ((Subscription)subscriptions[aKey]).BuildHTML();
				}
			}

			return string.Empty;
		}
	}

	/// <summary>
	/// Holds one subscription's values, which the store reads and changes directly while holding
	/// its lock.
	/// </summary>
	class Subscription
	{
		/// <summary>
		/// Each member's name, via ToString, becomes the visible label of its HTML field.
		/// </summary>
		private enum SubscriptionField
		{
			DiagramName,
			Handles,
			Timestamp,
			Data,
			SavedInstance
		}

		public string Key;
		public string SavedInstance;
		public DateTime AccessTime;
		public string SubscriptionHandles;
		public string RealtimeData;

		public Subscription(string key, string savedInstance, DateTime accessTime, string subscriptionHandles)
		{
			Key = key;
			SavedInstance = savedInstance;
			SubscriptionHandles = subscriptionHandles;
			AccessTime = accessTime;
			RealtimeData = null;
		}

		public string BuildHTML()
		{
			StringBuilder back = new StringBuilder();
			back.Append("<div class='record'>\n");

			back.Append(BuildHTMLField(SubscriptionField.DiagramName, Key));
			back.Append(BuildHTMLField(SubscriptionField.Handles, SubscriptionHandles));
			back.Append(BuildHTMLField(SubscriptionField.Timestamp, AccessTime.ToString()));
			back.Append(BuildHTMLField(SubscriptionField.Data, RealtimeData));
			back.Append(BuildHTMLField(SubscriptionField.SavedInstance, SavedInstance));

			back.Append("</div>\n");
			return back.ToString();
		}

		/// <summary>
		/// For example, Handles "&lt;a/&gt;" gives the label Handles, the tag "(wellformed xml)"
		/// and the encoded text "&amp;lt;a/&amp;gt;". A null value becomes empty, fails to parse
		/// and is tagged "(not xml)".
		/// </summary>
		private static string BuildHTMLField(SubscriptionField subscriptionField, string data)
		{
			if (data == null)
			{
				data = string.Empty;
			}

			return string.Format("<span class='fieldname'>{0}</span><div class='field'>{1} : {2}</div>\n",
				subscriptionField.ToString(), IsWellFormed(data) ? "(wellformed xml)" : "(not xml)",
				HttpUtility.HtmlEncode(data));
		}

		/// <summary>
		/// Counts as well-formed only if XmlDocument.LoadXml parses it. Only XmlException is
		/// caught, so other exceptions propagate.
		/// </summary>
		private static bool IsWellFormed(string str)
		{
			if (str == null)
			{
				return false;
			}

			try
			{
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(str);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}
	}
}
