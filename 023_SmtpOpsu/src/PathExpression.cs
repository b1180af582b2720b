namespace SmtpOpsu
{
	/// <summary>
	/// The steps of a node path that MarkupParser resolves and NavigationNode.Select walks, one
	/// step at a time; empty steps (a leading or doubled separator) are skipped.
	/// </summary>
	internal sealed class PathExpression
	{
		private readonly string[] steps;
		private int next;

		public PathExpression(string path, string separator)
		{
			this.steps = path.Split(new string[] { separator }, System.StringSplitOptions.RemoveEmptyEntries);
		}

		public bool o()
		{
			return this.HasMoreSteps();
		}

		public bool HasMoreSteps()
		{
			return this.next < this.steps.Length;
		}

		public object NextStep()
		{
			return this.steps[this.next++];
		}
	}
}
