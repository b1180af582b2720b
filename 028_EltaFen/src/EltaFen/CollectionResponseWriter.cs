/*
 * Produces collection-shaped JSON output on top of JsonFeedWriter. BeginWrite names the entity
 * from DatabaseName and ElementName and rebuilds PropertyMappings from CurrentEntity's mapping
 * list. FinishWriting either hands a status value to the "_response" item on an empty result or
 * defers to the base writer. The static generic helpers each forward to a single framework call.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Security.Cryptography;
using MelmeTro;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using EltaFen;

namespace EltaFen
{
	internal sealed class CollectionResponseWriter : JsonFeedWriter
	{
		public override void BeginWrite(BusContext context)
		{
			base.BeginWrite(context);
			box = false;
			// The pieces join into the form Collection(DatabaseName.ElementNameOutput).
			EntityName = IncludeTag.ConcatenateParts(new string[]
			{
				"Collection(",
				DatabaseName,
				".",
				ElementName,
				"Output)"
			}, '͔', 'ͷ');
			// Without a current entity, PropertyMappings is left exactly as the base BeginWrite
			// left it.
			if (CurrentEntity != null)
			{
				HtmlTableWriter.ClearTable<Hashtable>(PropertyMappings, 518, 614);
				for (int i = 0; i < CurrentEntity.bsw.t(); i++)
				{
					FilterOptions mapping = (FilterOptions)CurrentEntity.bsw.G(i);
					string name = mapping.Separator as string;
					string typeName = mapping.Header as string;
					// The key is the lowercased name and the value keeps the original name and
					// type text. Lookups by key therefore ignore case.
					PropertyMappings.p(ObjectStack.ToLowerText<string>(name, 395, 438), new AtomFeedWriter.PropertyMapping(name, typeName));
				}
			}
		}

		public override void FinishWriting(BusContext j)
		{
			// This branch is taken only when a current entity exists, it has no mappings and no
			// entries were written. All other cases fall through to the base writer's normal
			// finish.
			if (CurrentEntity != null && (CurrentEntity.bsw == null || CurrentEntity.bsw.t() == 0) && base.EntryCount <= 0)
			{
				object obj = j.FindItem("_response");
				// If "_response" is not a FeedData, the empty case writes nothing at all.
				if (obj is FeedData)
				{
					((FeedData)obj).yO("statuscode", RandomAccessFile.ConcatStrings<object, object>("", 204, 'ʂ', 684));
					return;
				}
			}
			else
			{
				base.FinishWriting(j);
			}
		}

		protected internal override void WriteStatusHeaders(BusContext context, bool isError)
		{
			object obj = context.FindItem("_response");
			if (obj is FeedData)
			{
				// Error writes "400" and success writes "200". Nothing is recorded when the
				// context holds no FeedData response.
				if (isError)
				{
					(obj as FeedData).yO("statuscode", "400");
					return;
				}
				((FeedData)obj).yO("statuscode", "200");
			}
		}

		internal static byte[] ComputeHashBytes<T0>(T0 algorithm, byte[] data, int key, short seed) where T0 : HashAlgorithm
		{
			return algorithm.ComputeHash(data);
		}

		internal static WebRequest CreateWebRequest<T0>(T0 uri, int key, short seed) where T0 : Uri
		{
			return WebRequest.Create(uri);
		}

		internal static void SetReferer<T0, T1>(T0 request, T1 referer, char key, short seed) where T0 : HttpWebRequest where T1 : class
		{
			request.Referer = referer as string;
		}

		internal static StatementType GetStatementType<T0>(T0 args, int key, int seed) where T0 : RowUpdatingEventArgs
		{
			return args.StatementType;
		}
	}
}
