/*
 * Answers from the name alone by suffix-matching it against ".queued"; the FileWrapper argument is
 * not read.
 */
namespace QuadeRix {
internal sealed class QueuedMessageChecker : IPermissionChecker {
public bool HasQueuedTemplate(FileWrapper a, string b) {
bool c = MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(b, ".queued", 754, '\u02EF');
		return c;
	}
}
}
