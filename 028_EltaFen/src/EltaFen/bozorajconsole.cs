/*
 * Derives AES key material from a password and salt, and models resource paths. AesKeyStrength
 * turns a level of 1, 2 or 3 into a key size of 16, 24 or 32 bytes, plus a half size that is used
 * as the salt length. AesKeyMaterial.Initialize picks a salt of that half size and calls
 * DeriveKeys. DeriveKeys cuts one derived byte run into key, iv and a two-byte password verifier,
 * and caches its inputs so that a repeat call with the same password, salt and size does no work.
 * ResourcePath keeps Name, Host, Root and Target in step, and Target is recomputed whenever the
 * host or the name changes.
 */
using System;
using System.Collections;
using System.IO;

namespace EltaFen
{
internal sealed class AesKeyStrength
  {
        public int GetKeySize()
        {
            return keySize;
        }

        public int GetHalfKeySize()
        {
            return halfKeySize;
        }

        int keySize = 0;

        int halfKeySize = 0;

        /// <summary>
        /// Any level other than 1, 2 or 3 throws IOException. halfKeySize is the integer half, so
        /// level 2 gives 24 and 12.
        /// </summary>
        public AesKeyStrength(int strength)
         {
  if(strength==3)  keySize = 32 ;
else if(strength==2) keySize = 24;
 else if(strength==1) keySize = 16 ;
else    throw new System.IO.IOException("Unknown level of AES encryption strength.");

     halfKeySize = keySize / 2;
    }
}
internal sealed class AesKeyMaterial
{
    internal byte[] iv = null;
    internal byte[] key = null;

    internal byte[] passwordVerifier = null;

    internal Int32 keyLength   =   0;

    internal byte[] salt = new byte[0];

    internal byte[] password = new byte[0];

    internal bool
      useStoredSalt
    =
        false;

    public AesKeyMaterial()
    {  }

      public void SetUseStoredSalt(bool value)
    {
        useStoredSalt = value;
    }

    public byte[] GetKey()
    {
        return (byte[])key ;
    }

    public byte[] GetIv()
    {
        return this.iv;
    }

    public byte[] GetPasswordVerifier()
    {
        return this.passwordVerifier;
    }

    public byte[] GetSalt()
    {
        return   salt   as  byte[];
    }

     public void DeriveKeys( byte[] passwordBytes,  byte[] saltBytes ,    AesKeyStrength strength)
    {
        // Returns early when the password, salt and key length all equal the last derived values,
        // so the stored key, iv and verifier are kept unchanged.
        if (CertificateCodec.BytesEqual(passwordBytes, password))
        {
             if (CertificateCodec.BytesEqual(saltBytes, salt))
            {
                 if( keyLength == strength.GetKeySize())
                {
                    return;
                }
            }
        }

        KeyDerivation derivation;

        derivation = new KeyDerivation(passwordBytes, saltBytes, 1000);

        int length;

        // One run covers key, iv and verifier. For level 3 this is 2 + 32*2 = 66 bytes, and the
        // copies below use offsets 0, 32 and 64.
        length = 2 + strength.GetKeySize()*2;

        byte[] derived;
        derived=derivation.DeriveBytes(length);

        key = new byte[strength.GetKeySize()];
        this.iv = new byte[strength.GetKeySize()];

        this.passwordVerifier = new byte[2];

        ArrayCopier.w(derived, 0, this.key, 0, strength.GetKeySize());
        ArrayCopier.w(derived, strength.GetKeySize(), this.iv, 0, strength.GetKeySize());
        ArrayCopier.w(derived, strength.GetKeySize() * 2, this.passwordVerifier, 0, 2);

        // The inputs are stored only after a full derivation, so the early-return test compares
        // against the values that produced the current key.
        password = passwordBytes;
        salt = saltBytes;
        keyLength = strength.GetKeySize();
    }

    public void Initialize(byte[] passwordBytes, AesKeyStrength strength)
    {
        object  saltValue  =   null;

        // A stored salt is reused only when useStoredSalt is set and its length matches the half
        // size. A 16-byte salt fits level 3 but not level 1, which falls back to KeyUtility.m(8).
        if ( useStoredSalt
                   &&
               salt.Length == strength.GetHalfKeySize()
           )
        {
            saltValue  =   this.salt;
        }
        else
        {
            saltValue   =   KeyUtility.m(strength.GetHalfKeySize());
        }

        this.DeriveKeys(passwordBytes, saltValue as  byte[] , strength);
    }
}

internal sealed class ResourcePath
  {
    public  string
        Target
        ,
        Name
        ,
        Root
        ,
        Host
        ;

    public ResourcePath()
    {
        this.Name = "";
        Host = "";
        Root = "";
        Target = "";
    }

    public ResourcePath(string name)
    {
        this.Name = name;
        Host = "";
        Root = "";
        Target = name;
    }

    /// <summary>
    /// Target is left to SetHost so that it follows the host:name rule; the four-argument
    /// constructor below takes Target as given instead.
    /// </summary>
    public ResourcePath(string host, string name, string root)
    {
        this.Name = name;

        Root = root  ;

        SetHost(host);
    }

    public ResourcePath(string host, string name, string root, string target)
    {
        this.Name = name;
        Host = host;
        Root = root;
        Target = target;
    }

    public ResourcePath(ResourcePath other)
    {
        this.Name = other.Name;
        Host = other.Host;
        Root = other.Root;
        Target = other.Target;
    }

    /// <summary>
    /// Builds Root followed by Name. A "/" is joined before Name only when Root is non-empty and
    /// the Matcher.R check of Root against "/" is false.
    /// </summary>
    public string BuildPath()
    {
        object path = this.Name;

        bool needsSlash =

               ConnectionBase      .MeasureLength<string>(Root, 657, 'ʅ')     >    0

               &&

                !Matcher.R<string, string>(this.Root, "/", 0x3c, 0x9)
            ;

        if (needsSlash == true)
        {
            path =    EventDispatcher      .JoinPair<string, string>("/", (path as string), 0xb5, 0xf1);
        }

        path  =   Root   +   (string)path;

        object result   =   (string)path  ;

        return (string)result;
    }

    /// <summary>
    /// With a non-empty host, Target becomes host, ":" and Name joined, so host "srv" and name "a"
    /// give "srv:a". Otherwise Target equals Name.
    /// </summary>
    public void SetHost(string host)
    {
        Host  =  host;

        bool hasHost =

                   ConnectionBase      .MeasureLength<string>(Host, 0x1b2, 'Ʀ')      > 0;

        if (hasHost == true)
        {
            Target =

                    AttributeEncoder    .JoinText<string, string, string>(host,     ":",    Name, '̻', 877)     ;
        }
        else
        {
            Target = Name;
        }
    }

    /// <summary>
    /// Re-runs SetHost with the current host so that Target reflects the new name.
    /// </summary>
    public void SetName(string name)
    {
        Name = name;

        SetHost (     Host      )     ;
    }

    /// <summary>
    /// True when value equals Target, Name or the result of BuildPath, each compared through
    /// EqualsIgnoreCase.
    /// </summary>
    public bool Matches(string value)
    {
        bool matched =

            ByteConverter.EqualsIgnoreCase(Target, value)
            ||
            ByteConverter.EqualsIgnoreCase(Name, value)
            ||
            ByteConverter.EqualsIgnoreCase(value, BuildPath());

        if (matched == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// checkA and checkB are not used.
    /// </summary>
    internal static System.Collections.IEnumerator GetItemsEnumerator<T0>(T0 items, char checkA, char checkB) where T0 : System.Collections.ArrayList
    {
        return items.GetEnumerator();
    }

    /// <summary>
    /// checkA and checkB are not used; the control is simply added to the given collection.
    /// </summary>
    internal static void AddChildControl<T0,T1>(T1 controls,T0 control,  char  checkA,int checkB)
        where T0: System.Web.UI.Control
        where T1: System.Web.UI.ControlCollection
    {
        controls.Add(control);
    }

     internal sealed class PathCursor
    {
        internal string    Text;
        internal int   Position;

        internal int      Line;
        internal ParseOwner     Owner;

        internal PathCursor()
        {
        }
    }

    internal sealed class CursorHolder
    {
        internal ValueHolder Value;

        internal CursorHolder()
        {
        }
    }
}
}
