/*
 * Models an XML digital signature as nested objects. Signature holds SignedInfo, the signature
 * value and KeyInfo, and KeyInfo holds X509Data. The constructors of Signature, KeyInfo,
 * SignedInfo and Reference create their child objects and set their string fields to empty. A new
 * Signature can therefore be walked down to DigestValue without null checks. Every Algorithm
 * string and X509Certificate stay null until they are assigned.
 */
using System;
using System.Collections.Generic;

namespace DalteLix.Fiscal.Modelo
{
    public class Signature
    {
        public Signature()
        {
            SignedInfo = new SignedInfo();
            SignatureValue = String.Empty;
            KeyInfo = new KeyInfo();
        }
        public SignedInfo SignedInfo { get; set; }

        public string SignatureValue { get; set; }

        public KeyInfo KeyInfo { get; set; }
    }
    public class KeyInfo
    {
        public KeyInfo()
        {
            X509Data = new X509Data();
        }

        public X509Data X509Data { get; set; }
    }
    public class X509Data
    {
        public string X509Certificate { get; set; }
    }
    public class SignedInfo
    {
        public SignedInfo()
        {
            CanonicalizationMethod = new CanonicalizationMethod();
            SignatureMethod = new SignatureMethod();
            Reference = new Reference();
        }
        public CanonicalizationMethod CanonicalizationMethod { get; set; }
        public SignatureMethod SignatureMethod { get; set; }
        public Reference Reference { get; set; }
    }
    public class CanonicalizationMethod
    {
        public string Algorithm { get; set; }
    }
    public class Reference
    {
        public Reference()
        {
            URI = String.Empty;
            // Transforms starts as an empty list, so callers can append to it without creating it
            // first.
            Transforms = new List<Transform>();
            DigestMethod = new DigestMethod();
            DigestValue = String.Empty;
        }
        public string URI { get; set; }
        public List<Transform> Transforms { get; set; }
        public DigestMethod DigestMethod { get; set; }

        public string DigestValue { get; set; }
    }
    public class DigestMethod
    {
        public string Algorithm { get; set; }
    }
    public class Transform
    {
        public string Algorithm { get; set; }
    }
    public class SignatureMethod
    {
        public string Algorithm { get; set; }
    }
}  
