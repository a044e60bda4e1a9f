/*
 * Sub-states with lowercase aliases of equal value hidden from COM; AsynchPaused and asynchPaused
 * are both 0, PauseRequested is 1.
 */
using System.Runtime.InteropServices;

namespace SeltaNia {
	public enum SubState {
		AsynchPaused, [ComVisible(false)] asynchPaused = AsynchPaused,
		PauseRequested, [ComVisible(false)] pauseRequested = PauseRequested,
		Processing, [ComVisible(false)] processing = Processing,
		ResponseWaiting, [ComVisible(false)] responseWaiting = ResponseWaiting,
	}
}
