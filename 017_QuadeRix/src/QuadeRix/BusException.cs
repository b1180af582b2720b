/*
 * Defines an internal exception type, derived from RSBException, that always passes an empty code.
 * Its message comes either straight from the caller or from an inner exception through
 * ExceptionMessageReader. It also holds two static helpers: one removes an ArrayList item and one
 * returns a certificate's extensions.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;
namespace QuadeRix {
	internal class BusException : RSBException {
		public BusException(string message):base("",message){
		}
		public BusException(Exception inner):base("",ExceptionMessageReader.GetExceptionMessage<Exception>(inner,927,972),inner){
		}
		internal static void RemoveItemAt<T0>(T0 list,int index,char key1,char key2) where T0:ArrayList {
			list.RemoveAt(index);
		}
		internal static X509ExtensionCollection GetExtensions<T0>(T0 certificate,char key1,int key2) where T0:X509Certificate2 {
			return certificate.Extensions;
		}
	}
}
