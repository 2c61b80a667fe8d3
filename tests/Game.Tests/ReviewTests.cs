// Job reviews: the reviews finished jobs pushed into the save, browsed on the hub's review panel with their stars,
// and the panel's average score.
using System.Linq;
using UnityEngine;
using Xunit;
using static JobKit;

public class ReviewTests : JobWorld
{
    // The save after the sunset job (the tumbleweed job next): four review slots unlocked, the given scores pushed.
    void HubWithReviews(params int[] scores)
    {
        Hub();
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        PersistentDataManager.OverwriteJobState(VVR_HUB.JobStates.Tumbleweed1);
        for (int i = 0; i < scores.Length; i++)
            JobReviewUtility.PushJobReview(i, new JobReview { clientName = "Client " + i, reviewText = "Review " + i, reviewScore = scores[i] });
        StartIn("VVR_LVL__HUB");
    }

    void ClickTile(int i)
    {
        Take(hubScene.tiles[i].gameObject);
        EngineHost.Seconds(1f);
    }

    string ShownName { get { return Get("AIName").text; } }
    TextMesh Get(string field) { return SceneKit.Get<TextMesh>(hubScene.reviews, field); }

    // The player clicks an unlocked tile and reads the client's review with its stars; a locked tile does nothing;
    // clicking the open tile again closes the review.
    [Fact]
    public void TheReviewPanelShowsTheClickedJobsReviewWithItsStars()
    {
        HubWithReviews(1, 2, 3, 5);
        Assert.Equal(new[] { false, false, false, false, true }, hubScene.tiles.Take(5).Select(t => t.questionMark.gameObject.activeSelf));
        ClickTile(3);
        Assert.Equal("Client 3", ShownName);
        Assert.Equal(5, hubScene.starsFull.Count(s => s.activeSelf));
        ClickTile(3);
        Assert.False(SceneKit.Get<Transform>(hubScene.reviews, "reviewParent").gameObject.activeSelf);
        ClickTile(1);
        Assert.Equal("Client 1", ShownName);
        Assert.Equal(new[] { true, true, false, false, false }, hubScene.starsFull.Select(s => s.activeSelf));
        ClickTile(1);
        ClickTile(4);
        Assert.False(SceneKit.Get<Transform>(hubScene.reviews, "reviewParent").gameObject.activeSelf);
    }

    // The average counts up in tenths to the mean of the unlocked reviews and stops on it.
    [Fact]
    public void TheAverageScoreCountsUpToTheMeanOfTheUnlockedReviews()
    {
        HubWithReviews(3, 4, 3, 4);
        EngineHost.Seconds(20f);
        Assert.Equal("3.5", Get("averageReviewText").text);
    }
}
