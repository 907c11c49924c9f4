/*
 * Stand-in for the Windows MIDI output calls that SimpleMidiLib.MidiPlayer makes through
 * winmm.dll; this machine has no MIDI device. It reports one output device and opens it with a
 * non-zero handle. Each short message is appended as one line of hex to the file named by the
 * environment variable WINMM_STUB_LOG, when that is set, so a run can read what was played. A
 * message to a handle that is not open is refused, as a device does, and not written.
 * Built to libwinmm.so; Mono finds it for "winmm.dll" when its folder is on LD_LIBRARY_PATH.
 */
#include <stdio.h>
#include <stdlib.h>

#define MMSYSERR_INVALHANDLE 5

static int open_handle = 0;

int midiOutGetNumDevs(void)
{
	return 1;
}

int midiOutOpen(int *handle, int deviceID, void *proc, int instance, int flags)
{
	*handle = open_handle = 1;
	return 0;
}

int midiOutClose(int handle)
{
	if (handle != open_handle || handle == 0)
		return MMSYSERR_INVALHANDLE;
	open_handle = 0;
	return 0;
}

int midiOutShortMsg(int handle, unsigned int message)
{
	const char *path = getenv("WINMM_STUB_LOG");
	if (handle != open_handle || handle == 0)
		return MMSYSERR_INVALHANDLE;
	if (path != NULL) {
		FILE *log = fopen(path, "a");
		if (log != NULL) {
			fprintf(log, "%06x\n", message);
			fclose(log);
		}
	}
	return 0;
}
