/*
 * Checks the event registry's listener rules against one list of call records.
 */
using System.Collections.Generic;
using Game.scenes.global;
using Xunit;

namespace FrogTanks.Tests;

public class EventTests
{
    [Fact]
    public void ListenKeepsTheFirstCallbackPerListenerAndIgnoreRemovesIt()
    {
        var calls = new List<string>();
        GlobalEventManager.Listen("TEST_EVENT", "a", _ => calls.Add("a1"));
        GlobalEventManager.Listen("TEST_EVENT", "a", _ => calls.Add("a2"));
        // A listener that ignores itself while the event is raised does not break the raise.
        GlobalEventManager.Listen("TEST_EVENT", "b", _ => { calls.Add("b"); GlobalEventManager.Ignore("TEST_EVENT", "b"); });
        GlobalEventManager.Raise("TEST_EVENT", null);
        GlobalEventManager.Raise("TEST_EVENT", null);
        GlobalEventManager.Ignore("TEST_EVENT", "a");
        GlobalEventManager.Raise("TEST_EVENT", null);
        GlobalEventManager.Raise("NOBODY_LISTENS", null);
        // Traced: the first raise adds a1 and b, and b removes itself; the second adds only a1;
        // once a is removed, the third raise and the event nobody listens to add nothing; a2 never
        // runs.
        Assert.Equal(new[] { "a1", "b", "a1" }, calls);
    }
}
