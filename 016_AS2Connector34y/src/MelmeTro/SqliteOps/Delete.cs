/*
 * Info returns a descriptor string assembled by SSLSockFilter.M from fixed parts, and Exec builds
 * a Ps object for the context's SQLite URL, configures it from context values, then makes one
 * final call.
 */
using AS2Connector30w;
using nsoftware.Sys.Internal.Public;
namespace MelmeTro.SqliteOps
{
	public class Delete : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return SSLSockFilter.M(new string[]
			{
				PM.k, 
				PM.D, 
				n(PD.J, PD.M, false, false), 
				PM.Mf, 
				PM.Mw, 
				PM.MD, 
				PM.Me, 
				Mh(PD.q, PD.w, ""), 
				Mg(PD.q, PM.kw, PM.kB), 
				Mg(PD.q, PM.kg, PM.ka), 
				PM.x
			}, 671, 715);
		}

		public void Exec(RSBContext ctx)
		{
			string sqliteDbUrl = GetSqliteDbUrl(ctx);
			// The value 4 given to Ps here is also passed to qw below.
			Pk dbOperation = new Ps(4);
			dbOperation.s(wh(ctx), sqliteDbUrl, wa(ctx), wc(ctx));
			dbOperation.wO(wi(ctx));
			dbOperation.wa(wL(ctx));
			dbOperation.qM(wv(ctx), qw(4, ctx));
			dbOperation.qw(ctx, ws(ctx));
		}
	}
}
