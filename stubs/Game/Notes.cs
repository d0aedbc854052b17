// Stand-in for the game's notes: the beatmap object manager's events, which the host's part raises by
// spawning, cutting and missing notes (a cut or missed note is then despawned, as in the game).
using System;

public enum ColorType
{
    None = -1,
    ColorA = 0,
    ColorB = 1
}

public class NoteData
{
    public NoteData(float time, ColorType colorType)
    {
        this.time = time;
        this.colorType = colorType;
    }

    public float time { get; }
    public ColorType colorType { get; }
}

public class NoteController
{
    public NoteController(NoteData noteData)
    {
        this.noteData = noteData;
    }

    public NoteData noteData { get; }
}

public readonly struct NoteCutInfo
{
    public readonly SaberType saberType;
    public readonly bool allIsOK;

    public NoteCutInfo(SaberType saberType, bool allIsOK)
    {
        this.saberType = saberType;
        this.allIsOK = allIsOK;
    }
}

public class BeatmapObjectManager
{
    public delegate void NoteWasCutDelegate(NoteController noteController, in NoteCutInfo noteCutInfo);

    public event Action<NoteController> noteWasSpawnedEvent;
    public event Action<NoteController> noteWasDespawnedEvent;
    public event Action<NoteController> noteWasMissedEvent;
    public event NoteWasCutDelegate noteWasCutEvent;

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public NoteController SpawnNote(NoteData noteData)
    {
        var noteController = new NoteController(noteData);
        noteWasSpawnedEvent?.Invoke(noteController);
        return noteController;
    }

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void CutNote(NoteController noteController, in NoteCutInfo noteCutInfo)
    {
        noteWasCutEvent?.Invoke(noteController, noteCutInfo);
        noteWasDespawnedEvent?.Invoke(noteController);
    }

    /// <summary>
    /// Stand-in only.
    /// </summary>
    public void MissNote(NoteController noteController)
    {
        noteWasMissedEvent?.Invoke(noteController);
        noteWasDespawnedEvent?.Invoke(noteController);
    }
}
