using System;
using System.Security.Cryptography;
using System.Web;

namespace shared30l {

internal sealed class NamespaceDeclaration2 : CertificateBase {

    private string value;
    private string prefix;

    ///
    /// <summary>Creates an  empty instance that can be populated later.</summary>
    ///
    public NamespaceDeclaration2() : this("", "") {
    }

    ///
    /// <summary>Creates a new instance with the specified URI and prefix
    /// (which can be empty).</summary>
    ///
    public NamespaceDeclaration2(string uri, string prefix) {
        value = uri;
        this.prefix = prefix;
    }

    ///
    /// <summary>Gets the namespace URI of this node.</summary>
    ///
    public string GetValue() {
        string a = value;
        return a;
    }

    ///
    /// <summary>Gets the prefix of this namespace.</summary>
    ///
    public string GetPrefix() {
        string a = prefix;
        return a;
    }

    ///
    /// <summary>Implementation specific method for setting the URI of
    /// this namespace.</summary>
    ///
    public void SetValue(string value) {
        this.value = value;
    }

    ///
    /// <summary>Implementation specific method for setting the prefix of
    /// this namespace.</summary>
    ///
    public void SetPrefix(string prefix) {
        this.prefix = prefix;
    }

    ///
    /// <summary>Checks for the equality of this namespace to another. </summary>
    /// <remarks>
    /// <p class="MsoBodyText">When a string is passed, it is compared with the
    /// namespace URI; other objects use the base comparison.</p>
    /// </remarks>
    ///
    public override bool Equals(object obj) {
        string text;
        bool flag = obj is string;
        if (flag) {
            text = (string)obj;
            bool flag1 = text.IndexOf(":") > 0;
            if (flag1) {
                flag = (prefix + ":" + text) == (prefix + ":" + value);
            } else {
                flag = text.Equals(value);
            }
        } else {
            flag = base.Equals(obj);
        }
        return flag;
    }

    ///
    /// <summary>Gets a hash code for this namespace instance.</summary>
    ///
    public override int GetHashCode() {
        int a = base.GetHashCode();
        return a;
    }

    ///
    /// <summary>Returns the string representation of this namespace.</summary>
    ///
    public override string ToString() {
        OutputBuffer a = new OutputBuffer();
        a.nq("xmlns");
        if (prefix != "xmlns") {
            a.nq(":" + prefix);
        }
        a.nq("=\"" + value + "\"");
        string str = a.h();
        return str;
    }

    ///
    /// <summary>Returns the cloned object</summary>
    ///
    public override object Clone() {
        object obj = MemberwiseClone();
        return obj;
    }

    ///
    /// <summary>Compares the namespace URI with the given value.</summary>
    /// <param name="uri">the value to compare</param>
    /// <returns>true if equals to the given URI, false otherwise</returns>
    ///
    public bool IsValueEqual(string uri) {
        bool a = ArraySlicer.rm(value, uri);
        return a;
    }

    internal static void SetKeySize(AsymmetricAlgorithm algorithm, int keySize, int reserved1, int reserved2) {
        algorithm.KeySize = keySize;
    }

    internal static Uri GetRequestUrl(HttpRequest request, int reserved1, int reserved2) {
        return request.Url;
    }

    internal static bool TryParseBool(string text, ref bool result, int reserved1, int reserved2) {
        return bool.TryParse(text, out result);
    }
}
}
