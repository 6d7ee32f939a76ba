namespace BouncingBallAds
{
    /// <summary>
    /// An ad network that AdManager can ask for a rewarded video: it reports the start, the reward
    /// and a failure through the three events, each with the placement.
    /// </summary>
    public interface AdProvider
    {
        event RewardAdFinishedWithSuccessDelegate rewardFinishedSuccessfullyEvent;

        event RewardAdStartDelegate rewardAdStartEvent;

        event RewardAdFinishedWithFailureDelegate rewardFinishedWithFailureEvent;

        void playRewardVideo(string placement);

        /// <summary>
        /// Stops reporting the outcome of the video under way.
        /// </summary>
        void cancelRewardVideo();
    }
}
