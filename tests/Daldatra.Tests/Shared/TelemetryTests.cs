using System.Diagnostics;
using Daldatra.Shared.Telemetry;

namespace Daldatra.Tests.Shared;

public class TelemetryTests
{
    [Fact]
    public void Activities_carry_type_initiator_and_exceptions()
    {
        var source = Telemetry.ActivitySource;
        var stopped = new List<Activity>();
        using var listener = new ActivityListener
        {
            ShouldListenTo = s => s == source,
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = stopped.Add,
        };
        // Sampling everything from this source makes the activities recorded, so their tags can be
        // read.
        ActivitySource.AddActivityListener(listener);

        using (Telemetry.StartActivityInitiatorScope(ActivityType.Script, "outer"))
        {
            Assert.Throws<InvalidOperationException>(() => Telemetry.WithActivity(ActivityType.IgnorableBackgroundTask, "work", _ =>
            {
                // The event's failure is tagged under its name ("step.exception.message",
                // "step.duration_ms"), and the exception still leaves WithActivity.
                Telemetry.WithActivityEvent("step", (Action)(() => throw new InvalidOperationException("bad")));
            }));
        }
        // Disposing the scope clears the initiator.
        Assert.Null(Telemetry.ActivityInitiator);

        var activity = Assert.Single(stopped, a => a.OperationName == "work");
        Assert.Equal("IgnorableBackgroundTask", activity.GetTagItem(ActivityTags.ActivityType));
        // A nested activity is tagged with the enclosing scope's initiator.
        Assert.Equal("outer", activity.GetTagItem("activity.initiator"));
        Assert.Equal("bad", activity.GetTagItem("step.exception.message"));
        Assert.NotNull(activity.GetTagItem("step.duration_ms"));

        var before = activity.TagObjects.Count();
        // Setting Unset leaves the tag count unchanged.
        activity.SetActivityType(ActivityType.Unset);
        Assert.Equal(before, activity.TagObjects.Count());
    }
}
