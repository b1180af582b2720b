/*
 * Info returns a descriptor string assembled from fixed parts, and Exec builds a Ps object for the
 * context's SQLite URL, configures it from context values, then ends with the call qB.
 */
using AS2Connector30w;
using nsoftware.Sys.Internal.Public;
namespace MelmeTro.SqliteOps
{
	public class Insert : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return SSLSockFilter.M(new string[]
			{
				PM.q, 
				PM.D, 
				n(PD.J, PD.M, false, false), 
				PM.Mf, 
				PM.Mn, 
				qM(PD.B, PD.r), 
				PM.Mw, 
				PM.MD, 
				Mh(PD.q, PD.w, ""), 
				Mg(PD.q, PM.kr, PM.kh), 
				Mg(PD.q, PM.kg, PM.kc), 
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
			// This call runs last, once s has set the connection and the calls above have applied
			// their context options.
			dbOperation.qB(ctx, ws(ctx));
		}
	}
}
