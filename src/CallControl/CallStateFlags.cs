/*
 * Stores the state of one call as plain fields. Each field is read and written through its own
 * accessor pair, with no validation or cross-field checks. Reset is the only member that changes
 * many fields at once, returning them to their defaults.
 */
namespace CallControl
{
	internal class CallStateFlags
	{
		private int level;

		private bool ready;

		private bool active;

		private bool pending;

		private int duration;

		private bool connected;

		private bool muted;

		private int retries;

		private int index;

		private bool held;

		private bool transferred;

		private bool conferenced;

		private bool recording;

		public bool IsMuted()
		{
			return muted;
		}

		public void SetMuted(bool value)
		{
			muted = value;
		}

		public bool IsConnected()
		{
			return connected;
		}

		public int GetDuration()
		{
			return duration;
		}

		/// <summary>
		/// The connection flag and duration can only be set together, since no separate duration
		/// setter exists. Pass the current duration when changing only the flag.
		/// </summary>
		public void SetConnection(bool value, int durationValue)
		{
			connected = value;
			duration = durationValue;
		}

		public void SetRetries(int value)
		{
			retries = value;
		}

		public int GetRetries()
		{
			return retries;
		}

		public void SetIndex(int value)
		{
			index = value;
		}

		public int GetIndex()
		{
			return index;
		}

		public bool IsTransferred()
		{
			return transferred;
		}

		public void SetTransferred(bool value)
		{
			transferred = value;
		}

		public bool IsConferenced()
		{
			return conferenced;
		}

		public void SetConferenced(bool value)
		{
			conferenced = value;
		}

		public bool IsHeld()
		{
			return held;
		}

		public void SetHeld(bool value)
		{
			held = value;
		}

		public bool IsRecording()
		{
			return recording;
		}

		public void SetRecording(bool value)
		{
			recording = value;
		}

		/// <summary>
		/// Clears every field to false or 0 except muted. A muted state survives Reset and must be
		/// cleared with SetMuted(false).
		/// </summary>
		public void Reset()
		{
			level = 0;
			ready = false;
			active = false;
			pending = false;
			duration = 0;
			connected = false;
			retries = 0;
			index = 0;
			held = false;
			transferred = false;
			conferenced = false;
			recording = false;
		}

		/// <summary>
		/// Stored as given with no range check, so a negative or any other value reads back
		/// unchanged from GetLevel.
		/// </summary>
		public void SetLevel(int value)
		{
			level = value;
		}

		public int GetLevel()
		{
			return level;
		}

		public void SetReady(bool value)
		{
			ready = value;
		}

		public bool IsReady()
		{
			return ready;
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public bool IsActive()
		{
			return active;
		}

		public void SetPending(bool value)
		{
			pending = value;
		}

		public bool IsPending()
		{
			return pending;
		}
	}
}
