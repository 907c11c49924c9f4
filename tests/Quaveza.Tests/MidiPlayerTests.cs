/*
 * Checks the shared MIDI player through the messages it sends. Notes, chords and callbacks play in
 * queue order with their program changes, and a newer chord replaces one still waiting. Queueing
 * goes on after a Join that timed out, long notes get their note-off, and note numbers are range
 * checked. Each queueing test waits on Join before reading the log.
 */
using System;
using System.Collections.Generic;
using SimpleMidiLib;
using Xunit;

namespace Quaveza.Tests
{
    public class MidiPlayerTests
    {
        /// <summary>
        /// One player instance serves every test in this class.
        /// </summary>
        static readonly MidiPlayer player = MidiPlayer.Instance;

        [Fact]
        public void NotesChordsAndCallbacksPlayInOrderWithTheirPrograms()
        {
            List<string> done = new List<string>();
            int[][] messages = Ui.MidiLog(() =>
            {
                player.QueueNote(60, 20, MidiPlayer.ProgramNumber.guitarElectricClean);
                player.QueueCallback(() => done.Add("after the note"));
                player.QueueChord(new byte[] { 64, 67 }, 20, MidiPlayer.ProgramNumber.banjo);
                player.QueueNote(62, 20, MidiPlayer.ProgramNumber.defaultProgram);
                player.QueueCallback(() => done.Add("at the end"));
            }, () => { player.Join(5000); return true; });

            // The banjo chord's two notes start in the order they were given.
            Assert.Equal(new[] { 60, 64, 67, 62 }, Ui.NotesOn(messages));
            Assert.Equal(new[] { "after the note", "at the end" }, done);
            List<string> programs = new List<string>();
            foreach (int[] m in messages)
            {
                // Status 0xc0 is a program change on channel 1, and 0x90 with a velocity above
                // zero is a note-on; a zero velocity there would end a note.
                if (m[0] == 0xc0) programs.Add("program " + m[1]);
                if (m[0] == 0x90 && m[2] > 0) programs.Add("note " + m[1]);
            }
            // The default program of a note keeps the banjo chosen for the chord before it; the
            // message counts programs from 0.
            Assert.Equal(new[] { "program 27", "note 60", "program 105", "note 64", "note 67", "note 62" },
                programs.GetRange(programs.IndexOf("program 27"), 6));
        }

        [Fact]
        public void ANewChordDropsAWaitingChordButNotTheNotes()
        {
            int[][] messages = Ui.MidiLog(() =>
            {
                // The 300 ms note is still sounding while the rest is queued, so the first chord
                // is still waiting when the second one arrives.
                player.QueueNote(60, 300, MidiPlayer.ProgramNumber.defaultProgram);
                player.QueueChord(new byte[] { 40, 44 }, 20, MidiPlayer.ProgramNumber.defaultProgram);
                player.QueueNote(62, 20, MidiPlayer.ProgramNumber.defaultProgram);
                player.QueueChord(new byte[] { 50, 54 }, 20, MidiPlayer.ProgramNumber.defaultProgram);
            }, () => { player.Join(5000); return true; });

            // The chord of 40 and 44 never sounds, yet note 62, queued between the chords, keeps
            // its place.
            Assert.Equal(new[] { 60, 62, 50, 54 }, Ui.NotesOn(messages));
        }

        [Fact]
        public void QueueingAfterAJoinThatTimedOutGoesOnWithTheSameWorker()
        {
            int[][] messages = Ui.MidiLog(() =>
            {
                player.QueueNote(60, 300, MidiPlayer.ProgramNumber.defaultProgram);
                player.QueueNote(61, 20, MidiPlayer.ProgramNumber.defaultProgram);
                // This 50 ms wait ends while note 60 still sounds.
                player.Join(50);
                player.QueueNote(62, 20, MidiPlayer.ProgramNumber.defaultProgram);
                // Time for the worker to reach the end of the queue.
                System.Threading.Thread.Sleep(600);
            }, () => { player.Join(5000); return true; });

            // Note 62, queued after the timed-out wait, still plays after 61.
            Assert.Equal(new[] { 60, 61, 62 }, Ui.NotesOn(messages));
        }

        [Fact]
        public void ANoteLongerThanTheIdleTimeIsStoppedBeforeTheDeviceCloses()
        {
            // The 5300 ms note is given up to 8000 ms to finish.
            int[][] messages = Ui.MidiLog(() => player.QueueNote(60, 5300, MidiPlayer.ProgramNumber.defaultProgram),
                () => { player.Join(8000); return true; });

            // Status 0x80 is a note-off; one must be sent for note 60.
            Assert.Contains(messages, m => m[0] == 0x80 && m[1] == 60);
        }

        [Fact]
        public void MidiNotesAreCountedFromAWithTheOctaveAndMustFitAByte()
        {
            // Note 3 of octave 5 is 60 and of octave 0 is 0, so each octave adds 12 and notes
            // count from A, with 3 as C.
            Assert.Equal(60, MidiPlayer.GetMidiNote(3, 5));
            Assert.Equal(0, MidiPlayer.GetMidiNote(3, 0));
            // Note 2 of octave 0 would fall to -1, and octave 22 reaches 264, past a byte, so both
            // calls throw.
            Assert.Throws<Exception>(() => MidiPlayer.GetMidiNote(2, 0));
            Assert.Throws<Exception>(() => MidiPlayer.GetMidiNote(3, 22));
        }
    }
}
