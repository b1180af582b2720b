/*
 * Info returns a descriptor string assembled from fixed parts, and Exec configures a Ps object for
 * the context's SQLite URL with more settings than the sibling operations, then ends with the call
 * i, which takes three context values.
 */
using AS2Connector30w;
using nsoftware.Sys.Internal.Public;
namespace MelmeTro.SqliteOps
{
	public class Select : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return SSLSockFilter.M(new string[]
			{
				PM.byc, 
				PM.D, 
				n(PD.J, PD.M, false, false), 
				PM.Mf, 
				PM.byi, 
				PM.Mw, 
				PM.MD, 
				PM.bye, 
				PM.Me, 
				PM.Mx, 
				PM.byj, 
				PM.Mi, 
				Mh(PD.q, PD.w, ""), 
				qq(PD.q, PM.Mt), 
				qq(PD.k, PM.MZ), 
				PM.x
			}, 503, 419);
		}

		public void Exec(RSBContext ctx)
		{
			string sqliteDbUrl = GetSqliteDbUrl(ctx);
			Pk dbOperation = new Ps(4);
			dbOperation.s(wh(ctx), sqliteDbUrl, wa(ctx), wc(ctx));
			dbOperation.wO(wi(ctx));
			dbOperation.wa(wL(ctx));
			dbOperation.wu(wn(ctx));
			dbOperation.wx(we(ctx));
			// The third argument to Mh is passed as null here.
			dbOperation.Mh(wv(ctx), wy(ctx), null);
			dbOperation.wg(wx(ctx));
			// wc gets a fixed 0 rather than a value from the context.
			dbOperation.wc(0);
			dbOperation.i(ctx, ws(ctx), wD(ctx), wf(ctx));
		}
	}
}
