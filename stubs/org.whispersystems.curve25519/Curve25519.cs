// Stand-in for the org.whispersystems.curve25519 package: signing with a 32-byte private key,
// verification with the matching 32-byte public key, and key generation. The signatures are real
// Ed25519 signatures (BouncyCastle); the agent signs with it and the backend stand-in verifies.
using Org.BouncyCastle.Math.EC.Rfc8032;
using Org.BouncyCastle.Security;

namespace org.whispersystems.curve25519;

public class Curve25519
{
    public const string BEST = "best";

    private static readonly SecureRandom _random = new();

    private Curve25519()
    {
    }

    public static Curve25519 getInstance(string type) => new();

    public Curve25519KeyPair generateKeyPair()
    {
        var privateKey = new byte[Ed25519.SecretKeySize];
        _random.NextBytes(privateKey);
        var publicKey = new byte[Ed25519.PublicKeySize];
        Ed25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
        return new Curve25519KeyPair(publicKey, privateKey);
    }

    public byte[] calculateSignature(byte[] privateKey, byte[] message)
    {
        if (privateKey?.Length != Ed25519.SecretKeySize)
        {
            throw new ArgumentException($"The private key must be {Ed25519.SecretKeySize} bytes.", nameof(privateKey));
        }
        var signature = new byte[Ed25519.SignatureSize];
        Ed25519.Sign(privateKey, 0, message, 0, message.Length, signature, 0);
        return signature;
    }

    public bool verifySignature(byte[] publicKey, byte[] message, byte[] signature)
    {
        return publicKey?.Length == Ed25519.PublicKeySize
            && signature?.Length == Ed25519.SignatureSize
            && Ed25519.Verify(signature, 0, publicKey, 0, message, 0, message.Length);
    }
}

public class Curve25519KeyPair(byte[] publicKey, byte[] privateKey)
{
    public byte[] getPublicKey() => publicKey;

    public byte[] getPrivateKey() => privateKey;
}
