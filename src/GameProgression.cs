/*
 * Tracks game time that runs at a variable TimeScale alongside unscaled real time, and turns it
 * into cycle ratios, a whole-cycle counter and forward distance. Each Update recomputes TimeScale
 * from a replaceable function, advances both clocks, reports the cycle ratio, and raises cycle
 * completion when CycleRatio wraps. StopProgression deactivates the GameObject, which halts
 * Update, so time stays frozen until StartProgression, which resets, or Resume, which does not.
 */
using System;
using UnityEngine;

public class GameProgression : MonoBehaviour
{
	public delegate void ProgressionDidCompleteCycle(GameProgression progress);
	public event ProgressionDidCompleteCycle DidCompleteCycleDelegate;
	
	public delegate void ProgressDidUpdated(GameProgression progress, float cycleRatio);
	public event ProgressDidUpdated DidUpdateDelegate;
	public event Action<int> OnSpeedLevelIndexChanged;

	public event Action OnStart;
	public event Action OnEnd;

	public static float ForwardBySeconde = 1.625f;
	
	public float CurrentTime { get; private set; }
	public float CurrentRealTime { get; private set; }

	/// <summary>
	/// Forward distance scales linearly: a CurrentTime of 2 gives 2 * 1.625 = 3.25.
	/// </summary>
	public float ForwardProgression => TimeToForward(CurrentTime);

	public const float CycleDuration = 1;
	[SerializeField] public ScoreManager scoreManager;
	public int SpeedLevelIndex = 0;
	
	public float[] SpeedLevels = new float[] { 1.7f, 1.9f, 2.1f, 2.3f, 2.5f, 2.8f, 3.1f };

	public float TimeScale = 1;
	
	/// <summary>
	/// Ratio inside the current cycle, measured from _cycleOffset and stretched by
	/// _cycleMultiplicator; with offset 3, multiplicator 2 and CurrentTime 4.5 it is (1.5 % 2) / 2
	/// = 0.75.
	/// </summary>
	public float CycleRatio => ((CurrentTime - _cycleOffset) % (CycleDuration * _cycleMultiplicator)) / (CycleDuration * _cycleMultiplicator);
	
	public int CycleCounter => _realCycleCounter;

	private int _realCycleCounter = 0;

	private float _cycleMultiplicator = 1;
	private float _cycleOffset = 0;

	private Func<float> _timeScaleComputationFunc;

	private void Awake()
	{
		SetDefaultTimeScaleComputationFunc();
	}

	public static float TimeToForward(float time)
	{
		return time * ForwardBySeconde;
	}

	public static float ForwardToTime(float forward)
	{
		return forward / ForwardBySeconde;
	}
	
	public void StartProgression()
	{
		Reset();
		
		gameObject.SetActive(true);
		
		OnStart?.Invoke();
	}
	
	public void Resume()
	{
		gameObject.SetActive(true);
		
		OnStart?.Invoke();
	}

	public void StopProgression()
	{
		gameObject.SetActive(false);
		
		OnEnd?.Invoke();
	}

	public void Reset()
	{
		SpeedLevelIndex = 0;
		OnSpeedLevelIndexChanged?.Invoke(SpeedLevelIndex);
		CurrentTime = 0;
		CurrentRealTime = 0;
		_cycleOffset = 0;
		_realCycleCounter = 0;
		_cycleMultiplicator = 1;

		SetDefaultTimeScaleComputationFunc();

		TimeScale = _timeScaleComputationFunc();
	}

	public void IncrementSpeedLevel()
	{
		SpeedLevelIndex++;
		OnSpeedLevelIndexChanged?.Invoke(SpeedLevelIndex);
	}

	public void StartNewCycle(float cycleMultiplicator = 1)
	{
		// The new cycle starts at the last whole-cycle boundary counted by Update, not at
		// CurrentTime.
		_cycleOffset = CycleDuration * _realCycleCounter;
		_cycleMultiplicator = cycleMultiplicator;
	}

	public void ForceCurrentTime(float value)
	{
		CurrentTime = value;
	}

	public void SetDefaultTimeScaleComputationFunc()
	{
		_timeScaleComputationFunc = TimeScaleComputation;
	}

	public void SetTimeScaleComputationFunc(Func<float> func)
	{
		_timeScaleComputationFunc = func;
	}

	void Update()
	{
		TimeScale = _timeScaleComputationFunc();
		
		var cycleRatio = CycleRatio;
		var prevCycleRatio = (CurrentTime % CycleDuration) / CycleDuration;

		var delta = Time.deltaTime;

		CurrentTime += delta * TimeScale;
		CurrentRealTime += delta;

		var curCycleRatio = CycleRatio;
		var newCycleRatio = (CurrentTime % CycleDuration) / CycleDuration;
		
		DidUpdateDelegate?.Invoke(this, curCycleRatio);

		// The plain ratio wraps at every whole CycleDuration, so _realCycleCounter counts
		// boundaries regardless of the multiplicator; a frame that crosses several boundaries
		// still adds only one.
		if (newCycleRatio < prevCycleRatio)
		{
			_realCycleCounter++;
		}

		if (curCycleRatio < cycleRatio)
		{
			DidCompleteCycleDelegate?.Invoke(this);
		}
	}

	public float TimeScaleComputation()
	{
		if (SpeedLevelIndex > SpeedLevels.Length - 1)
		{
			// Beyond the table the scale grows by 0.2 per level: index 9 gives 3.1 + (9 - 7) * 0.2
			// = 3.5.
			return SpeedLevels[SpeedLevels.Length - 1] + (SpeedLevelIndex - SpeedLevels.Length) * 0.2f;
		}
		else
		{
			return SpeedLevels[SpeedLevelIndex];
		}
	}
}
