/*
 * Plays MIDI notes and chords through the Windows multimedia API (winmm.dll), either blocking on
 * the caller's thread or queued to one background worker. Queue calls add items to a shared queue,
 * and a worker thread started on demand drains it in order, then sleeps on an event until more
 * arrive. Each play opens output device 0 if no handle is open and re-arms a timer. When the timer
 * fires, it closes the device and queues a quit, so the worker ends. The next Queue call then
 * starts a new worker. The handle, the worker reference and the queue are shared between callers,
 * the worker and the timer thread, and are guarded by locks on Instance, closeTimer and
 * messageQueue.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace SimpleMidiLib
{
    public class MidiPlayer
    {
        #region Constants and Statics

        /// <summary>
        /// Values count from 1, and ProgramChange subtracts one before sending. The value 0
        /// (defaultProgram) tells PlayNote and PlayChord to send no program change, so whatever
        /// program was last set stays in use.
        /// </summary>
        public enum ProgramNumber : byte
        {
            defaultProgram = 0,
            pianoAcousticGrand = 1,
            pianoBrightAcoustic = 2,
            pianoElectricGrand = 3,
            pianoHonkyTonk = 4,
            pianoElectric1 = 5,
            pianoElectric2 = 6,
            pianoHarpsichord = 7,
            pianoClavinet = 8,
            celesta = 9,
            glockenspiel = 10,
            musicBox = 11,
            vibraphone = 12,
            marimba = 13,
            xylophone = 14,
            tubularBells = 15,
            dulcimer = 16,
            organDrawbar = 17,
            organPercussive = 18,
            organRock = 19,
            organChurch = 20,
            organReed = 21,
            Accoridan = 22,
            Harmonica = 23,
            AccordianTango = 24,
            guitarNylonString = 25,
            guitarSteelString = 26,
            guitarElectricJazz = 27,
            guitarElectricClean = 28,
            guitarElectricMuted = 29,
            guitarOverdriven = 30,
            guitarDistortion = 31,
            guitarHarmonics = 32,
            bassAcoustic = 33,
            bassElectricFinger = 34,
            bassElectricPick = 35,
            bassFretless = 36,
            bassSlap1 = 37,
            bassSlap2 = 38,
            bassSynth1 = 39,
            bassSynth2 = 40,
            banjo = 106,
        }

        /// <summary>
        /// Builds MIDI status bytes, with the command in the high four bits and the channel in the
        /// low four.
        /// </summary>
        public class StatusByte
        {
            public const byte noteOff = 0x80;
            public const byte noteOn = 0x90;
            public const byte programChange = 0xC0;

            /// <summary>
            /// The channel is ORed in, so ch must be 0 to 15 to stay in the low nibble. For
            /// example, noteOn with channel 2 gives 0x92.
            /// </summary>
            public static byte GetWithChannel(byte start, int ch)
            {
                return (byte)(start | ch);
            }

            public static byte GetNoteOff(int ch)
            {
                return GetWithChannel(noteOff, ch);
            }

            public static byte GetNoteOn(int ch)
            {
                return GetWithChannel(noteOn, ch);
            }

            public static byte GetProgramChange(int ch)
            {
                return GetWithChannel(programChange, ch);
            }
        }

        #endregion Constants and Statics


        #region Public Variables

        /// <summary>
        /// openMidi and closeMidi lock on this shared instance, so the open/close guard is common
        /// to every MidiPlayer object.
        /// </summary>
        public static readonly MidiPlayer Instance = new MidiPlayer();

        #endregion Public Variables


        #region Private Variables

        /// <summary>
        /// Holds -1 until the first GetNumOutputDevices call, then keeps that first answer for the
        /// rest of the process.
        /// </summary>
        private static int numDevices = -1;

        /// <summary>
        /// A value of 0 means no device is open. openMidi sets it, and closeMidi clears it.
        /// </summary>
        private int handle;
        private byte channel;
        private byte velocity = 96;
        /// <summary>
        /// Sent each time the device is opened, so every fresh handle starts on this program until
        /// a note asks for another.
        /// </summary>
        private byte defaultProgramNumber = (byte)ProgramNumber.guitarSteelString;
        private Thread thread;
        /// <summary>
        /// Signalled by sendMsg after each item is added. Because it is an auto-reset event, the
        /// worker wakes once per Set and then drains everything queued.
        /// </summary>
        private AutoResetEvent waitEvent = new AutoResetEvent(false);
        /// <summary>
        /// A FIFO of MidiNote, MidiChord, CallbackDelegate and the boxed MidiMsg.quit, read by
        /// getMsg and written by sendMsg under a lock on itself.
        /// </summary>
        private ArrayList messageQueue = new ArrayList();
        /// <summary>
        /// Each successful openMidi pushes this single timer forward. It fires once and then closes
        /// the device.
        /// </summary>
        private Timer closeTimer;

        #endregion Private Variables


        #region External functions

        protected delegate void MidiOutProc(int handle, int msg, int instance, int param1, int param2);

        [DllImport("winmm.dll")]
        private static extern int midiOutOpen(ref int handle, int deviceID, MidiOutProc proc, int instance, int flags);

        [DllImport("winmm.dll")]
        private static extern int midiOutClose(int handle);

        [DllImport("winmm.dll")]
        protected static extern int  midiOutShortMsg(int handle, uint message);

        [DllImport("winmm.dll")]
        protected static extern int midiOutGetNumDevs();

        #endregion External functions



        /// <summary>
        /// The timer is created with no due time, so it stays idle until openMidi first arms it.
        /// </summary>
        public MidiPlayer()
        {
            closeTimer = new Timer(closeMidiCallback);
        }

        public static int GetNumOutputDevices()
        {
            if (numDevices == -1)
                numDevices = midiOutGetNumDevs();
            return numDevices;
        }

        /// <summary>
        /// Queues a quit for a running worker and waits at most 10 ms for it to end.
        /// </summary>
        ~MidiPlayer()
        {
            Thread curThread = thread;
            if (curThread != null)
            {
                sendMsg(MidiMsg.quit, true);
                if (curThread.IsAlive)
                    curThread.Join(10);
                thread = null;
            }
        }

        /// <summary>
        /// Packs the status into the low byte, the note into bits 8 to 15 and the velocity into
        /// bits 16 to 23. For example, note-on channel 0, note 60, velocity 96 gives 0x00603C90.
        /// </summary>
        private uint MakeMsg(byte status, byte noteNum, byte velocity)
        {
            return (uint)((velocity << 16) | (noteNum << 8) | status);
        }

        // returns true if success; the device stays open for holdTime ms and then 5 seconds more
        private bool openMidi(int holdTime = 0)
        {
            // Double-checked: the unlocked test skips the lock in the common open case, and the
            // inner test stops two threads from both opening a handle.
            if (handle == 0)
            {
                lock (Instance)
                {
                    if (handle == 0)
                    {
                        // Opens device 0 with no callback. On failure the handle is reset to 0 and
                        // the caller plays nothing.
                        int error = midiOutOpen(ref handle, 0, null, 0, 0);
                        if (error != 0)
                        {
                            handle = 0;
                            return false;
                        }

                        // set program
                        ProgramChange(defaultProgramNumber);
                    }
                }
            }
            lock (closeTimer)
            {
                // Each successful use restarts a single countdown, so the device closes only after
                // 5 seconds with no playing.
                closeTimer.Change(holdTime + 5000, Timeout.Infinite);
            }

            return true;
        }


        // automatically close after a bit since there are limited num handles
        private void closeMidiCallback(object ignored)
        {
            closeTimer.Change(Timeout.Infinite, Timeout.Infinite); // stop
            closeMidi();
        }

        private void closeMidi()
        {
            if (handle != 0)
            {
                lock (Instance)
                {
                    if (handle != 0)
                    {
                        midiOutClose(handle);
                        handle = 0;
                    }
                }
            } // end if not closed already
            // Queuing a quit after closing makes the idle worker wake and end. A later Queue call
            // starts a fresh worker, and that call reopens the device.
            sendMsg(MidiMsg.quit, true);
        }

        private void startThread()
        {
            lock (messageQueue)
            {
                // A quit the worker has not read yet is taken back, so what is queued next plays.
                messageQueue.Remove(MidiMsg.quit);
            }
            if (thread != null)
                return;

            // Only reached when no worker exists, so anything left unread by an earlier worker is
            // dropped before the new one starts.
            lock (messageQueue)
            {
                messageQueue.Clear();
            }
            thread = new Thread(threadRun);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on the background worker. It handles items strictly in queue order and blocks for
        /// the whole length of each note or chord before taking the next.
        /// </summary>
        private void threadRun()
        {
            while (true)
            {
                object msg = null;
                while ((msg = getMsg()) != null)
                {
                    if (msg.GetType() == typeof(MidiNote))
                    {
                        MidiNote note = (MidiNote)msg;
                        // Opening here with no hold time just checks the device is available.
                        // PlayNote then reopens with the note's duration, which extends the close
                        // timer.
                        if (openMidi())
                        {
                            // A start callback that returns false skips both the note and its stop
                            // callback.
                            if (note.DoStartCallback())
                            {
                                PlayNote(note);
                                note.DoStopCallback();
                            }
                        }
                    }
                    else if (msg.GetType() == typeof(MidiChord))
                    {
                        if (openMidi())
                        {
                            MidiChord chord = (MidiChord)msg;
                            PlayChord(chord);
                        }
                    }
                    else if (msg.GetType() == typeof(MidiMsg))    // quit thread
                    {
                        // Clearing the reference lets startThread create a new worker for later
                        // items.
                        thread = null;
                        return;
                    }
                    else if (msg.GetType() == typeof(CallbackDelegate))
                    {
                        CallbackDelegate callback = (CallbackDelegate)msg;
                        callback();
                    }
                }
                // If sendMsg signalled while the queue was being drained, the event is still set,
                // so WaitOne returns at once and nothing queued is missed.
                waitEvent.WaitOne();
            }
        }

        /// <summary>
        /// Removes and returns the oldest item, or null when the queue is empty, which ends the
        /// inner drain loop.
        /// </summary>
        private object getMsg()
        {
            object note = null;
            lock (messageQueue)
            {
                if (messageQueue.Count > 0)
                {
                    note = messageQueue[0];
                    messageQueue.RemoveAt(0);
                }
            }
            return note;
        }

        /// <summary>
        /// With replace set, every queued item of the same runtime type is removed before msg is
        /// appended. Only the newest chord, or a single quit, remains pending.
        /// </summary>
        private void sendMsg(object msg, bool replace)
        {
            lock (messageQueue)
            {
                if (replace)
                {
                    int count = messageQueue.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (messageQueue[i].GetType() == msg.GetType())
                        {
                            // Stepping i back re-examines the slot the removal shifted down, and
                            // the count shrinks to match the list.
                            messageQueue.RemoveAt(i--);
                            count--;
                        }
                    }
                }
                messageQueue.Add(msg);
            }
            // Signalled after the lock is released, so the worker can take the new item straight
            // away.
            waitEvent.Set();
        }

        #region Delegates

        public delegate void CallbackDelegate();

        private enum MidiMsg
        {
            quit
        }

        public delegate bool NoteStartDelegate(MidiNote note, object userData);

        public delegate void NoteStopDelegate(MidiNote note, object userData);

        #endregion Delegates


        #region Member Classes

        /// <summary>
        /// One queued note. The optional callbacks run on the worker thread around playback and
        /// receive the userData given at construction.
        /// </summary>
        public class MidiNote
        {
            public byte NoteNum;
            public int Duration;  // in milliseconds
            public ProgramNumber ProgramNum;
            private NoteStartDelegate startCallback;
            private NoteStopDelegate stopCallback;
            private object userData;

            public MidiNote(byte noteNum, int duration, ProgramNumber programNum)
            {
                NoteNum = noteNum;
                Duration = duration;
                ProgramNum = programNum;
            }

            public MidiNote(byte noteNum, int duration, ProgramNumber programNum, NoteStartDelegate startCallback, NoteStopDelegate stopCallback, object userData)
            {
                NoteNum = noteNum;
                Duration = duration;
                ProgramNum = programNum;
                this.startCallback = startCallback;
                this.stopCallback = stopCallback;
                this.userData = userData;
            }

            public bool DoStartCallback()
            {
                // With no start callback the note always plays.
                return (startCallback == null || startCallback(this, userData));
            }

            public void DoStopCallback()
            {
                if (stopCallback != null)
                    stopCallback(this, userData);
            }
        }

        /// <summary>
        /// Delay is left at 0 by the three-argument constructor, so all notes start and stop
        /// together.
        /// </summary>
        public class MidiChord
        {
            public byte[] NoteNums;
            public int Duration;  // in milliseconds
            public int Delay;     // in milliseconds, between starts and then between stops
            public ProgramNumber ProgramNum;

            public MidiChord(byte[] noteNums, int duration, ProgramNumber programNum)
            {
                NoteNums = noteNums;
                Duration = duration;
                ProgramNum = programNum;
            }

            public MidiChord(byte[] noteNums, int duration, int delay, ProgramNumber programNum)
            {
                NoteNums = noteNums;
                Duration = duration;
                Delay = delay;
                ProgramNum = programNum;
            }
        }

        #endregion Member Classes



        /// <summary>
        /// Shifts noteNum down by 3 and adds 12 per octave. For example, noteNum 3 and octave 5
        /// give 0 + 60 = 60. Results outside 0 to 255 throw.
        /// </summary>
        public static byte GetMidiNote(int noteNum, int octave)
        {
            int val = noteNum - 3 + (octave * 12);
            if (val < 0 || val > 255)
                throw new System.Exception("Note out of range: " + val);

            return (byte)val;
        }

        public void ProgramChange(byte progNum)
        {
            // This goes to the current handle. While the device is closed the handle is 0.
            // progNum counts from 1, as ProgramNumber does, and the message counts from 0.
            midiOutShortMsg(handle, MakeMsg(StatusByte.GetProgramChange(channel), (byte)(progNum - 1), 0));
        }

        public void QueueNote(byte note, int duration, ProgramNumber programNum)
        {
            QueueNote(note, duration, programNum, null, null, null);
        }

        public void QueueNote(byte note, int duration, ProgramNumber programNum, NoteStartDelegate startCallback, NoteStopDelegate stopCallback, object userData)
        {
            startThread();
            // Notes are queued with replace off, so every queued note plays in order.
            sendMsg(new MidiNote(note, duration, programNum, startCallback, stopCallback, userData), false);            
        }

        public void QueueChord(byte[] notes, int duration, ProgramNumber programNum)
        {
            QueueChord(notes, duration, 0, programNum);
        }

        public void QueueChord(byte[] notes, int duration, int delay, ProgramNumber programNum)
        {
            startThread();
            // Replace is on, so a chord queued before an earlier chord has started takes that
            // chord's place in the queue.
            sendMsg(new MidiChord(notes, duration, delay, programNum), true);
        }

        public void QueueCallback(CallbackDelegate callback)
        {
            startThread();
            // The callback runs on the worker after every item queued before it, which makes it
            // usable as a completion marker.
            sendMsg(callback, false);
        }

        /// <summary>
        /// Returns when all notes are over, or after timeout
        /// </summary>
        /// <param name="millisecondsTimeout"></param>
        public void Join(int millisecondsTimeout)
        {
            Thread curThread = thread;
            if (curThread != null)
            {
                // The quit lands behind the queued items. Join therefore returns once they finish
                // or the timeout ends; the worker is dropped only once it has ended, so a later
                // Queue call goes on with it instead of starting a second one.
                sendMsg(MidiMsg.quit, true);
                if (curThread.Join(millisecondsTimeout))
                    thread = null;
            }
        }

        public void PlayNote(MidiNote note)
        {
            PlayNote(note.NoteNum, note.Duration, note.ProgramNum);
        }

        /// <summary>
        /// Blocks the calling thread for duration ms. The worker uses this same path for queued
        /// notes.
        /// </summary>
        public void PlayNote(byte noteNum, int duration, ProgramNumber programNum)
        {
            if (openMidi(duration))
            {
                if (programNum != ProgramNumber.defaultProgram)
                    ProgramChange((byte)programNum);

                midiOutShortMsg(handle, MakeMsg(StatusByte.GetNoteOn(channel), noteNum, velocity));
                // The note sounds for this whole sleep. The note-off that follows uses velocity 0.
                Thread.Sleep(duration);
                midiOutShortMsg(handle, MakeMsg(StatusByte.GetNoteOff(channel), noteNum, 0));
            }
        }

        public void PlayChord(MidiChord chord)
        {
            PlayChord(chord.NoteNums, chord.Duration, chord.Delay, chord.ProgramNum);
        }
               
        public void PlayChord(byte[] noteNums, int duration)
        {
            PlayChord(noteNums, duration, 0, ProgramNumber.defaultProgram);
        }

        /// <summary>
        /// Hold time is the full chord length. For 3 notes, duration 1000 and delay 100: the starts
        /// take 300, the wait is 700 and the stops take 300, so openMidi(1300) keeps the device
        /// open 6300 ms. An empty array just sleeps for duration.
        /// </summary>
        public void PlayChord(byte[] noteNums, int duration, int delay, ProgramNumber programNum)
        {
            if (openMidi(Math.Max(duration, delay * noteNums.Length) + delay * noteNums.Length))
            {
                if (programNum != ProgramNumber.defaultProgram)
                    ProgramChange((byte)programNum);

                foreach (byte noteNum in noteNums)
                {
                    // Same status byte as StatusByte.GetNoteOn(channel). Each note starts delay ms
                    // after the previous one.
                    midiOutShortMsg(handle, MakeMsg((byte)(StatusByte.noteOn | channel), noteNum, velocity));
                    Thread.Sleep(delay);
                }
                // Subtracts the time already spent on staggered starts and never sleeps a negative
                // time.
                Thread.Sleep(Math.Max(duration - (delay * noteNums.Length), 0));
                foreach (byte noteNum in noteNums)
                {
                    // In MIDI, a note-on with velocity 0 ends the note. Stops follow the same
                    // order and spacing as the starts.
                    midiOutShortMsg(handle, MakeMsg((byte)(StatusByte.noteOn | channel), noteNum, 0));
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
