/*
 * Tests pin down the subscription store's behaviour through the same ref-parameter call the host
 * makes. xUnit builds a new class instance for each test, so every test starts with an empty store
 * and the default field values. The fields instance, time, handles and data serve as the ref
 * arguments. Whatever the store writes back into them feeds the next call unless the test resets
 * them.
 */
using System;
using Interop.PMLWebReach;
using static Interop.PMLWebReach.SubscriptionRequestType;
using WebReach.ManagedSubscriptionStore;
using Xunit;

public class SubscriptionStoreTests
{
	/// <summary>
	/// kCreateNew stores this time because the time field starts at it. Later, one hour on, tells a
	/// new access time apart from the creation time.
	/// </summary>
	private static readonly DateTime Created = new DateTime(2026, 1, 1, 8, 0, 0);
	private static readonly DateTime Later = Created.AddHours(1);

	private readonly ISubscriptionStore store = new SubscriptionStore();
	private string instance = "<diagram/>";
	private DateTime time = Created;
	private string handles = "h1";
	private string data = null;

	// Calls the store as the host does; the fields carry the ref values in and out.
	private bool Call(SubscriptionRequestType type, string key = "k1")
	{
		// The request type goes last, after all four ref values, as in the interface.
		return store.getSubscriptionInfo(key, ref instance, ref time, ref handles, ref data, type);
	}

	[Fact]
	public void CreateNewStoresSubscriptionUnderItsKey()
	{
		Assert.True(Call(kCreateNew));
		Assert.Equal(new[] { "k1" }, store.getAllSubscriptionKeys());
	}

	[Fact]
	public void SaveRealtimeDataStoresDataOnKnownKey()
	{
		Call(kCreateNew);
		data = "<data/>";
		Assert.True(Call(kSaveRealtimeData));
		// Clearing data first proves that the value seen after kRestore was written back by the
		// store.
		data = null;
		Call(kRestore);
		Assert.Equal("<data/>", data);
	}

	[Fact]
	public void GetHandlesAnswersTrueOnlyOnceDataExists()
	{
		Call(kCreateNew);
		// A freshly created record has no realtime data yet, so kGetHandles answers false.
		Assert.False(Call(kGetHandles));
		data = "<data/>";
		Call(kSaveRealtimeData);
		Assert.True(Call(kGetHandles));
	}

	[Fact]
	public void RestoreHandsBackDataAndTakesNewAccessTime()
	{
		Call(kCreateNew);
		data = "<data/>";
		Call(kSaveRealtimeData);
		data = null;
		time = Later;
		Assert.True(Call(kRestore));
		Assert.Equal("<data/>", data);
		// Resetting to default makes kSaveInstance's written-back time show what the store holds
		// rather than the leftover field.
		time = default;
		Call(kSaveInstance);
		Assert.Equal(Later, time);
	}

	[Fact]
	public void SaveInstanceReadsStoredValuesBack()
	{
		Call(kCreateNew);
		instance = null;
		time = default;
		handles = null;
		Assert.True(Call(kSaveInstance));
		Assert.Equal("<diagram/>", instance);
		Assert.Equal(Created, time);
		Assert.Equal("h1", handles);
	}

	[Fact]
	public void UpdateTimeSetsAccessTime()
	{
		Call(kCreateNew);
		time = Later;
		Assert.True(Call(kUpdateTime));
		time = default;
		Call(kSaveInstance);
		Assert.Equal(Later, time);
	}

	[Fact]
	public void DeleteRemovesSubscription()
	{
		Call(kCreateNew);
		Assert.True(Call(kDelete));
		Assert.Empty(store.getAllSubscriptionKeys());
	}

	[Fact]
	public void GetAllSubscriptionKeysListsKeys()
	{
		Call(kCreateNew, "k2");
		Call(kCreateNew, "k1");
		string[] keys = store.getAllSubscriptionKeys();
		// Sorted so the test does not depend on the order the store lists its keys in.
		Array.Sort(keys);
		Assert.Equal(new[] { "k1", "k2" }, keys);
	}

	[Fact]
	public void HtmlShowsTheFiveFields()
	{
		Call(kCreateNew);
		string html = store.getSubscriptionInfoAsHTML("k1");
		Assert.StartsWith("<div class='record'>", html);
		foreach (string field in new[] { "DiagramName", "Handles", "Timestamp", "Data", "SavedInstance" })
		{
			Assert.Contains("<span class='fieldname'>" + field + "</span>", html);
		}
		Assert.Contains(": k1</div>", html);
		// The timestamp appears as DateTime.ToString() in the current culture, so the expected
		// text is built the same way.
		Assert.Contains(": " + Created.ToString() + "</div>", html);
	}

	[Fact]
	public void CreateNewOverExistingKeyReplacesRecord()
	{
		Call(kCreateNew);
		data = "<data/>";
		Call(kSaveRealtimeData);
		instance = "second";
		Assert.True(Call(kCreateNew));
		// Answering false shows that re-creating the key dropped the data saved on the old record.
		Assert.False(Call(kGetHandles));
		instance = null;
		Call(kSaveInstance);
		Assert.Equal("second", instance);
	}

	[Fact]
	public void RestoreWithoutDataSucceedsAndChangesNothing()
	{
		Call(kCreateNew);
		data = "kept";
		time = Later;
		// With no saved data, kRestore still succeeds but leaves the data field and the stored
		// time as they were, as the next checks show.
		Assert.True(Call(kRestore));
		Assert.Equal("kept", data);
		Assert.False(Call(kGetHandles));
		Call(kSaveInstance);
		Assert.Equal(Created, time);
	}

	[Fact]
	public void UnknownOrNullKeyAnswersFalseOrEmpty()
	{
		// Every request type except kCreateNew must answer false on a key that was never created.
		foreach (SubscriptionRequestType type in Enum.GetValues(typeof(SubscriptionRequestType)))
		{
			if (type != kCreateNew)
			{
				Assert.False(Call(type, "never"));
			}
		}
		// A null key is refused even for kCreateNew and adds no key.
		Assert.False(Call(kCreateNew, null));
		Assert.Empty(store.getAllSubscriptionKeys());
		Assert.Equal(string.Empty, store.getSubscriptionInfoAsHTML(null));
		Assert.Equal(string.Empty, store.getSubscriptionInfoAsHTML("never"));
	}

	[Fact]
	public void HtmlMarksXmlAndEncodesValues()
	{
		Call(kCreateNew);
		string html = store.getSubscriptionInfoAsHTML("k1");
		// Values that parse as XML are marked wellformed and HTML-encoded, while an empty data
		// value counts as not xml.
		Assert.Contains("SavedInstance</span><div class='field'>(wellformed xml) : &lt;diagram/&gt;</div>", html);
		Assert.Contains("Handles</span><div class='field'>(not xml) : h1</div>", html);
		Assert.Contains("Data</span><div class='field'>(not xml) : </div>", html);
	}

	[Fact]
	public void KeysAreASnapshot()
	{
		Call(kCreateNew);
		string[] keys = store.getAllSubscriptionKeys();
		Call(kCreateNew, "k2");
		Call(kDelete);
		// The array taken earlier keeps its contents after later creates and deletes.
		Assert.Equal(new[] { "k1" }, keys);
		Assert.Equal(new[] { "k2" }, store.getAllSubscriptionKeys());
	}
}
