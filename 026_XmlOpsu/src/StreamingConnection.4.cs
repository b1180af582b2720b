/*
 * Maps base state to a local one and sets timeout, path and stream options, keeping path and
 * stream choices exclusive.
 */
namespace XmlOpsu {
	partial class StreamingConnection {
		internal override void UpdateState() {
			state = base.GetState();
			if (state == 0) {
				// For base state 0, activity equal to IdleState gives 2, anything else 1.
				state = this.GetActivity() == IdleState ? 2 : 1;
			}
		}

		public virtual void SetTimeout(int val) { 
			this.TimeoutSeconds = val;
		}

		public string GetTargetPath() {
			string s = this.TargetPath;

			return s;
		}

		public void SetTargetPath(string val) {
			this.TargetPath = ArrayHelper.FilterControlChars(val);
			// A non-empty path detaches LocalStream so WriteToOutput uses the file.
			if (this.TargetPath.Length != 0)
			{
				this.LocalStream = null;
			}
		}

		public string GetSourcePath()
		{
			string s = this.SourcePath;

			return s;
		}

		public void SetSourcePath(string val)
		{
            this.SourcePath = ArrayHelper.FilterControlChars(val);
			// A non-empty path clears SourceStream, which GetSourceSize would otherwise prefer.
			if (this.SourcePath.Length != 0)
			{
				this.SourceStream = null;
			}
		}

		public void SetSourceStream(StreamWrapper2 val)
		{
			this.SourceStream = val;
		}

		internal void Restart()
		{
			this.ResetConnection();
			phase = 1;
		}
	}
}
