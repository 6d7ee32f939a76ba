/*
 * Callback signatures for reward ad start, success and failure, each taking a placement, plus a
 * boolean result for the continue popup.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public delegate void RewardAdStartDelegate(string placement);

public delegate void ContinuePopupResultDelegate(bool success);
public delegate void RewardAdFinishedWithSuccessDelegate(string placement);

public delegate void RewardAdFinishedWithFailureDelegate(string placement);
