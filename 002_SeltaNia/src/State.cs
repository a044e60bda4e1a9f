/*
 * Device states, each with a lowercase alias of equal value hidden from COM by ComVisible(false);
 * numbering continues after each alias, so Startup and startup are 0 and Resetting is 1.
 */
using System.Runtime.InteropServices;

namespace SeltaNia {
	public enum State {
		Startup, [ComVisible(false)] startup = Startup,
		Resetting, [ComVisible(false)] resetting = Resetting,
		Standby, [ComVisible(false)] standby = Standby,
		Initializing, [ComVisible(false)] initializing = Initializing,
		Idle, [ComVisible(false)] idle = Idle,
		Busy, [ComVisible(false)] busy = Busy,
		Paused, [ComVisible(false)] paused = Paused,
		ErrorHandling, [ComVisible(false)] errorHandling = ErrorHandling,
		InError, [ComVisible(false)] inError = InError,
	}
}
