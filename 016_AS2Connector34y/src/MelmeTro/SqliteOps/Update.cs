/*
 * Info returns a descriptor string assembled from fixed parts, and Exec builds a Ps object for the
 * context's SQLite URL, configures it from context values, then ends with the call P.
 */
using AS2Connector30w;
using nsoftware.Sys.Internal.Public;
namespace MelmeTro.SqliteOps
{
	public class Update : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return SSLSockFilter.M(new string[]
			{
				PM.O, 
				PM.D, 
				n(PD.J, PD.M, false, false), 
				PM.Mf, 
				PM.byh, 
				PM.Mw, 
				PM.MD, 
				PM.Me, 
				qJ(PD.B, PD.r), 
				Mh(PD.q, PD.w, ""), 
				Mg(PD.q, PM.qn, PM.qs), 
				Mg(PD.q, PM.kg, PM.qP), 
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
			dbOperation.qM(wv(ctx), qw(4, ctx));
			// This last call passes qB(0, ctx) together with the ws and wt context values, after
			// the setup above.
			dbOperation.P(ctx, ws(ctx), wt(ctx), qB(0, ctx));
		}
	}
}
