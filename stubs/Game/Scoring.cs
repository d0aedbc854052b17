// Stand-in for the game's score, combo, energy and song time: plain controllers whose events the
// host's part raises with the values it chooses. A cut's score is the sum of its three parts; the song
// time runs from the moment the level's audio controller is made.
using System;
using UnityEngine;

public abstract class ScoringElement {}

public class GoodCutScoringElement : ScoringElement
{
    public GoodCutScoringElement(CutScoreBuffer cutScoreBuffer)
    {
        this.cutScoreBuffer = cutScoreBuffer;
    }

    public CutScoreBuffer cutScoreBuffer { get; }
}

public class CutScoreBuffer
{
    public CutScoreBuffer(in NoteCutInfo noteCutInfo, int beforeCutScore, int centerDistanceCutScore, int afterCutScore)
    {
        this.noteCutInfo = noteCutInfo;
        this.beforeCutScore = beforeCutScore;
        this.centerDistanceCutScore = centerDistanceCutScore;
        this.afterCutScore = afterCutScore;
    }

    public NoteCutInfo noteCutInfo { get; }
    public int beforeCutScore { get; }
    public int centerDistanceCutScore { get; }
    public int afterCutScore { get; }
    public int cutScore => beforeCutScore + centerDistanceCutScore + afterCutScore;
}

public interface IScoreController
{
    event Action<int, int> scoreDidChangeEvent;
    event Action<int, float> multiplierDidChangeEvent;
    event Action<ScoringElement> scoringForNoteStartedEvent;
    event Action<ScoringElement> scoringForNoteFinishedEvent;
    int immediateMaxPossibleMultipliedScore { get; }
}

public class ScoreController : IScoreController
{
    public event Action<int, int> scoreDidChangeEvent;
    public event Action<int, float> multiplierDidChangeEvent;
    public event Action<ScoringElement> scoringForNoteStartedEvent;
    public event Action<ScoringElement> scoringForNoteFinishedEvent;

    public int immediateMaxPossibleMultipliedScore { get; private set; }

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void ChangeScore(int multipliedScore, int modifiedScore, int immediateMaxPossibleMultipliedScore)
    {
        this.immediateMaxPossibleMultipliedScore = immediateMaxPossibleMultipliedScore;
        scoreDidChangeEvent?.Invoke(multipliedScore, modifiedScore);
    }

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void ChangeMultiplier(int multiplier, float progress) => multiplierDidChangeEvent?.Invoke(multiplier, progress);

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void StartScoring(ScoringElement scoringElement) => scoringForNoteStartedEvent?.Invoke(scoringElement);

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void FinishScoring(ScoringElement scoringElement) => scoringForNoteFinishedEvent?.Invoke(scoringElement);
}

public interface IComboController
{
    event Action<int> comboDidChangeEvent;
}

public class ComboController : IComboController
{
    public event Action<int> comboDidChangeEvent;

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void ChangeCombo(int combo) => comboDidChangeEvent?.Invoke(combo);
}

public interface IGameEnergyCounter
{
    event Action<float> gameEnergyDidChangeEvent;
}

public class GameEnergyCounter : IGameEnergyCounter
{
    public event Action<float> gameEnergyDidChangeEvent;

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void ChangeEnergy(float energy) => gameEnergyDidChangeEvent?.Invoke(energy);
}

public interface IAudioTimeSource
{
    float songTime { get; }
}

public class AudioTimeSyncController : IAudioTimeSource
{
    private readonly float _startTime = Time.time;

    public float songTime => Time.time - _startTime;
}
