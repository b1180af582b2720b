/*
 * Static constructor assigns 0, 1 and 2 to inherited R, s, D.
 */
namespace HttpOpsp {
	internal sealed class StatusCodes : StatusBase {
        static StatusCodes() {
            R = 0;
            s = 1;
            D = 2;
        }
    }
}
