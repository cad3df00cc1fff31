// Stand-in for the Java runtime types that Xamarin.Android binds (Java.Lang, Java.IO, Java.Util, Java.Security,
// Javax.Crypto), written from the app's calls: only what the app calls. Crypto hands on to System.Security.Cryptography.
using System.Security.Cryptography;
using Android.App;

namespace Java.Lang
{
    /// <summary>Root of the Java-bound types.</summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Always zero in this stub; in Xamarin.Android, Handle is the JNI reference to the bound
        /// Java object.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    public interface ICharSequence
    {
        ICharSequence SubSequenceFormatted(int start, int end);
        int Length();
        string ToString();
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly global::System.Action _action;
        public Runnable(global::System.Action action) { _action = action; }
        public void Run() => _action?.Invoke();
    }

    public class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public int Length() => _value.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new String(_value.Substring(start, end - start));
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public int IntValue() => _value;
        public static explicit operator int(Integer value) => value._value;
        public override string ToString() => _value.ToString();
    }

    public class Boolean : Object
    {
        readonly bool _value;
        public Boolean(bool value) { _value = value; }
        public bool BooleanValue() => _value;
        public override string ToString() => _value ? "true" : "false";
    }

    public class Throwable : global::System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, global::System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}

namespace Java.Net
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}

namespace Java.Nio
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}

namespace Java.Interop
{
    /// <summary>Marks a method that JavaScript may call by its name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : System.Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>A path on the local disk.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) : this(global::System.IO.Path.Combine(parent.Path, child)) { }
        public File(string parent, string child) : this(global::System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string AbsolutePath => global::System.IO.Path.GetFullPath(Path);
        public string Name => global::System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public bool Mkdir()
        {
            if (Exists() || !System.IO.Directory.Exists(global::System.IO.Path.GetDirectoryName(AbsolutePath)))
                return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            // Directory.Delete throws IOException for a folder that is not empty, where Java's
            // delete returns false.
            if (System.IO.Directory.Exists(Path)) { System.IO.Directory.Delete(Path); return true; }
            return false;
        }

        static readonly List<string> s_deleteOnExit = new List<string>();

        /// <summary>The file is deleted when the process ends.</summary>
        public void DeleteOnExit()
        {
            lock (s_deleteOnExit)
            {
                if (s_deleteOnExit.Count == 0)
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => { lock (s_deleteOnExit) foreach (var p in s_deleteOnExit) new File(p).Delete(); };
                s_deleteOnExit.Add(AbsolutePath);
            }
        }

        /// <summary>
        /// Unlike Java, a prefix shorter than three characters is not rejected, and a missing
        /// directory is created here instead of causing an IOException.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory?.Path ?? global::System.IO.Path.GetTempPath();
            System.IO.Directory.CreateDirectory(dir);
            string path;
            do path = global::System.IO.Path.Combine(dir, prefix + Random.Shared.NextInt64(long.MaxValue) + (suffix ?? ".tmp"));
            while (System.IO.File.Exists(path));
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return new File(path);
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly Guid _value;
        UUID(Guid value) { _value = value; }
        /// <summary>
        /// Guid.Parse accepts forms Java rejects, such as braces or no hyphens, and throws
        /// FormatException where Java throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string value) => new UUID(Guid.Parse(value));
        public override string ToString() => _value.ToString();
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }
}

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        byte[] GetEncoded();
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    /// <summary>The "AndroidKeyStore": secret keys by alias, kept in the app's data folder so they survive restarts.</summary>
    public class KeyStore : Java.Lang.Object
    {
        public interface ILoadStoreParameter { }

        KeyStore() { }

        /// <summary>
        /// The type is ignored and Load does nothing, so the store works without it; Java throws
        /// KeyStoreException for an unknown type or for use before Load.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        internal static string Folder => global::System.IO.Path.Combine(AndroidSystem.DataDir, "keystore");

        static string AliasFile(string alias) => global::System.IO.Path.Combine(Folder, Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(alias)));

        public void Load(ILoadStoreParameter param) { }

        public bool ContainsAlias(string alias) => System.IO.File.Exists(AliasFile(alias));

        /// <summary>
        /// The password is ignored and every stored key comes back as AES with readable bytes,
        /// while AndroidKeyStore keys give null from getEncoded.
        /// </summary>
        public IKey GetKey(string alias, char[] password) =>
            ContainsAlias(alias) ? new Javax.Crypto.SecretKey("AES", System.IO.File.ReadAllBytes(AliasFile(alias))) : null;

        internal static void Store(string alias, byte[] key)
        {
            System.IO.Directory.CreateDirectory(Folder);
            System.IO.File.WriteAllBytes(AliasFile(alias), key);
        }
    }
}

namespace Javax.Crypto
{
    using Java.Security;

    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    public class AEADBadTagException : GeneralSecurityException
    {
        public AEADBadTagException(string message) : base(message) { }
    }

    internal class SecretKey : Java.Lang.Object, IKey
    {
        readonly byte[] _key;
        public SecretKey(string algorithm, byte[] key) { Algorithm = algorithm; _key = key; }
        public string Algorithm { get; }
        public byte[] GetEncoded() => (byte[])_key.Clone();
    }

    /// <summary>AES keys; a key of the Android keystore is stored under the alias of its spec.</summary>
    public class KeyGenerator : Java.Lang.Object
    {
        readonly string _algorithm;
        Android.Security.Keystore.KeyGenParameterSpec _spec;

        KeyGenerator(string algorithm) { _algorithm = algorithm; }

        /// <summary>
        /// The provider is ignored.
        /// </summary>
        public static KeyGenerator GetInstance(string algorithm, string provider) => new KeyGenerator(algorithm);

        public void Init(Android.Security.Keystore.KeyGenParameterSpec spec) { _spec = spec; }

        public IKey GenerateKey()
        {
            var key = RandomNumberGenerator.GetBytes((_spec?.KeySize ?? 256) / 8);
            if (_spec != null)
                KeyStore.Store(_spec.KeystoreAlias, key);
            return new SecretKey(_algorithm, key);
        }
    }

    /// <summary>"AES/GCM/NoPadding" as Java does it: the tag follows the cipher text.</summary>
    public class Cipher : Java.Lang.Object
    {
        CipherMode _mode;
        IKey _key;
        Spec.GCMParameterSpec _spec;

        Cipher() { }

        public static Cipher GetInstance(string transformation)
        {
            // Only the AES/GCM prefix is checked, and an unknown transformation raises the base
            // GeneralSecurityException where Java throws NoSuchAlgorithmException.
            if (!transformation.StartsWith("AES/GCM", StringComparison.OrdinalIgnoreCase))
                throw new GeneralSecurityException("Unsupported transformation: " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode mode, IKey key, Spec.GCMParameterSpec spec)
        {
            _mode = mode;
            _key = key;
            _spec = spec;
        }

        public byte[] DoFinal(byte[] input)
        {
            // Unlike Java, calling DoFinal before Init gives NullReferenceException instead of
            // IllegalStateException, and encrypting twice with the same key and IV is not refused.
            int tagLen = _spec.TLen / 8;
            using var gcm = new AesGcm(_key.GetEncoded(), tagLen);
            if (_mode == CipherMode.EncryptMode)
            {
                var result = new byte[input.Length + tagLen];
                gcm.Encrypt(_spec.GetIV(), input, result.AsSpan(0, input.Length), result.AsSpan(input.Length));
                return result;
            }
            if (input.Length < tagLen)
                throw new AEADBadTagException("Input too short");
            var plain = new byte[input.Length - tagLen];
            try { gcm.Decrypt(_spec.GetIV(), input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain); }
            catch (AuthenticationTagMismatchException) { throw new AEADBadTagException("mac check in GCM failed"); }
            return plain;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec : Java.Lang.Object
    {
        readonly byte[] _iv;
        public GCMParameterSpec(int tLen, byte[] iv) { TLen = tLen; _iv = (byte[])iv.Clone(); }
        public int TLen { get; }
        public byte[] GetIV() => (byte[])_iv.Clone();
    }
}
