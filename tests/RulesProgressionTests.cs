// Rules of the run's timing and layout: speed levels and cycles, platform lanes, which platforms
// oscillate, how a song's notes become platforms and sounds, and the song order.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesProgressionTests : RulesTest
{
    static GameProgression NewProgression() => new GameObject("GameProgression").AddComponent<GameProgression>();

    [Fact]
    public void SpeedFollowsTheTableThenGrowsByAFifthPerLevelAndResetReturnsToTheFirst()
    {
        var progression = NewProgression();
        var changes = new List<int>();
        progression.OnSpeedLevelIndexChanged += changes.Add;

        // The table runs from level 0 to level 6 (1.7 to 3.1); level 7 repeats 3.1, and each level
        // after adds 0.2.
        var expected = new[] { 1.7f, 1.9f, 2.1f, 2.3f, 2.5f, 2.8f, 3.1f, 3.1f, 3.3f, 3.5f, 3.7f };
        for (var level = 0; level < expected.Length; level++)
        {
            Assert.Equal(expected[level], progression.TimeScaleComputation(), 3);
            progression.IncrementSpeedLevel();
        }
        // Each increment raises the event with the new index, 1 to 11.
        Assert.Equal(Enumerable.Range(1, expected.Length), changes);

        // Update applies the level's speed to the game time, not to the real time.
        progression.SpeedLevelIndex = 1;
        Engine.Frame();
        // One frame is 1/60 s of real time, so level 1 moves game time by 1.9/60.
        Assert.Equal(1.9f / 60, progression.CurrentTime, 5);
        Assert.Equal(1f / 60, progression.CurrentRealTime, 5);

        progression.Reset();
        Assert.Equal(0, changes.Last());
        Assert.Equal(1.7f, progression.TimeScale);
        Assert.Equal(0, progression.CurrentTime);
    }

    [Fact]
    public void CyclesCompleteOncePerCycleAndANewCycleRestartsOnTheLastBoundaryWithItsMultiplicator()
    {
        var progression = NewProgression();
        progression.Reset();
        // A time scale of 1 makes each cycle last one second, so 3.5 seconds gives three completed
        // cycles.
        progression.SetTimeScaleComputationFunc(() => 1f);
        var completed = 0;
        progression.DidCompleteCycleDelegate += p => completed++;

        Wait(3.5f);
        Assert.Equal(3, completed);
        Assert.Equal(3, progression.CycleCounter);

        // A super jump of two cycles, asked for half-way through the fourth cycle.
        progression.StartNewCycle(2);
        Assert.Equal(0.25f, progression.CycleRatio, 3);
        Wait(2);
        Assert.Equal(4, completed);
        Assert.Equal(5, progression.CycleCounter);

        // At 5.5 s the cycle restarts at boundary 5 with a multiplicator of 1: 0.5/1.
        progression.StartNewCycle();
        Assert.Equal(0.5f, progression.CycleRatio, 3);
        Wait(1);
        Assert.Equal(5, completed);
    }

    [Fact]
    public void LanesAreFiveEvenStepsAlignedPlatformsKeepTheLastLaneAndEdgesBalanceOut()
    {
        var generator = new PlatformXPositionGenerator();
        generator.Reset();
        var lanes = new List<int>();
        var leftMinusRight = 0;
        for (var i = 0; i < 5000; i++)
        {
            var x = generator.Generate(4);
            // With a width of 4, lane n sits at x = 2n - 4, so lanes 0 to 4 give -4 to 4.
            Assert.Equal(generator.lastRange * 2 - 4, x, 3);
            Assert.Equal(x, generator.Generate(4, true), 3);
            lanes.Add(generator.lastRange);
            leftMinusRight += generator.lastRange == 0 ? 1 : generator.lastRange == 4 ? -1 : 0;
            // Each edge pick pushes the next rolls to the other side, so one edge never leads by more than two.
            Assert.InRange(leftMinusRight, -2, 2);
        }
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, lanes.Distinct().OrderBy(l => l));

        for (var i = 0; i < 200; i++)
        {
            // Excluding lanes 0 and 4 leaves x between -2 and 2.
            Assert.InRange(generator.Generate(4, false, new[] { 0, 4 }), -2.001f, 2.001f);
        }
    }

    [Fact]
    public void OscillationFollowsTheRangesFromTheStartOfEachRun()
    {
        // Two runs check that ResetProbabilities starts the ranges again.
        for (var run = 0; run < 2; run++)
        {
            PlatformOscillator.ResetProbabilities();
            var moves = Enumerable.Range(0, 2041).Select(_ => PlatformOscillator.HasToDoOscillation(null)).ToArray();
            bool[] Slice(int from, int to) => moves.Skip(from).Take(to - from + 1).ToArray();

            Assert.DoesNotContain(true, Slice(0, 9));
            Assert.Single(Slice(10, 19), true);
            Assert.Equal(moves[19], moves[20]);
            Assert.DoesNotContain(true, Slice(21, 25));
            Assert.Single(Slice(26, 29), true);
            Assert.Equal(moves[29], moves[30]);
            Assert.Equal(2, Slice(31, 39).Count(m => m));
            Assert.Equal(moves[39], moves[40]);
            // From here on moves are random, so the bounds are wide.
            Assert.InRange(Slice(41, 2040).Count(m => m), 600, 800);
        }
    }

    const string Song = "{\"tracks\":[" +
        "{\"notes\":[{\"midi\":60,\"time\":0,\"duration\":0.25},{\"midi\":62,\"time\":0.5,\"duration\":0.25},{\"midi\":64,\"time\":1,\"duration\":0.25},{\"midi\":65,\"time\":1.5,\"duration\":0.25}]}," +
        "{\"notes\":[{\"midi\":1,\"time\":1.0},{\"midi\":2,\"time\":0.25},{\"midi\":3,\"time\":-0.2},{\"midi\":4,\"time\":1.9}]}," +
        "{\"notes\":[{\"midi\":5,\"time\":0.25,\"duration\":0.1}]}," +
        "{\"notes\":[{\"midi\":6,\"time\":1.75,\"duration\":0.1},{\"midi\":7,\"time\":0.4}]}]}";

    [Fact]
    public void EachMainNoteGathersTheOtherTracksNotesUntilTheNextMainNote()
    {
        var notes = new SequencesSamplesProvider(new TextAsset(Song)).GetSamplesSequence();

        Assert.Equal(new[] { 60, 62, 64, 65 }, notes.Select(n => n.noteToPlay.midi));
        // Track 1 gives the perfect notes, in time order. A note before the first main note joins
        // it, one exactly on a main note's time joins that note, and one after the last joins the
        // last.
        Assert.Equal(new[] { "3,2", "", "1", "4" }, notes.Select(n => string.Join(",", n.perfectNotes.Select(p => p.midi))));
        // Tracks 2 and 3 give the background notes.
        Assert.Equal(new[] { "5,7", "", "", "6" }, notes.Select(n => string.Join(",", n.backgroundNotes.Select(p => p.midi))));
    }

    [Fact]
    public void NotesAreStretchedToOneCyclePerMainNoteAfterTheStartOffset()
    {
        var player = new GameObject("GameNotesPlayer").AddComponent<GameNotesPlayer>();
        // An offset of 2 with main notes 0.5 apart doubles times and durations: 0.25 becomes 2.5,
        // 0.4 becomes 2.8, and 1.75 becomes 5.5 with duration 0.1 becoming 0.2.
        player.Load(new SequencesSamplesProvider(new TextAsset(Song)), 2);

        Assert.Equal(new[] { 2f, 3f, 4f, 5f }, player.Notes.Select(n => n.noteToPlay.time));
        Assert.Equal(0.5f, player.Notes[0].noteToPlay.duration, 4);
        Assert.Equal(new[] { 2.5f, 2.8f }, player.Notes[0].backgroundNotes.Select(n => n.time), Near);
        Assert.Equal(5.5f, player.Notes[3].backgroundNotes[0].time, 4);
        Assert.Equal(0.2f, player.Notes[3].backgroundNotes[0].duration, 4);

        // Uneven gaps: each main note still comes one cycle after the last, its background notes in between.
        player.Load(new SequencesSamplesProvider(new TextAsset("{\"tracks\":[{\"notes\":[{\"time\":0},{\"time\":0.5},{\"time\":0.75},{\"time\":1.75}]}," +
            "{\"notes\":[]},{\"notes\":[{\"time\":0.625}]}]}")));
        Assert.Equal(new[] { 0f, 1f, 2f, 3f }, player.Notes.Select(n => n.noteToPlay.time));
        Assert.Equal(1.5f, player.Notes[1].backgroundNotes[0].time, 4);
    }

    [Fact]
    public void SongsNeverRepeatBackToBackAndNextBecomesTheCurrentSong()
    {
        var all = new GameObject("AllMusic").AddComponent<AllMusic>();
        all.Musics = Enumerable.Range(0, 3).Select(i => new GameObject("Song" + i).AddComponent<Music>()).ToArray();
        // The list is built before the first call to Next.
        all.GenerateRandomList();

        var previous = all.CurrentMusic;
        var played = new List<Music>();
        for (var i = 0; i < 300; i++)
        {
            var next = all.Next();
            Assert.NotSame(previous, next);
            Assert.Same(next, all.CurrentMusic);
            played.Add(next);
            previous = next;
        }
        Assert.All(all.Musics, m => Assert.Contains(m, played));

        // A single song follows itself.
        all.Musics = new[] { played[0] };
        all.GenerateRandomList();
        Assert.Same(played[0], all.Next());
    }
}
