/*
 * Version 7 of a library entry's info signature. It stores the InfoSignatureV7 string on the
 * entry's target data structure when that implements ILibraryEntryWithSignature. It loads data
 * from two named embedded resources as raw bytes. Creating and checking signatures go to the base
 * class's RSA type-B routines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DentalConfig.GenericLibrary
{
    public sealed class GenericInfoSignatureV7<T>: GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV7(GenericLibraryEntry<T> library):base(library) {

        }

        public override uint Version=> 7;

        public override string? Signature
        {
            get
            {
                // Returns null when there is no library or the target lacks the interface.
                return (_library?.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV7;
            }
            set
            {
                // In those same cases the setter drops the value without error.
                if ((_library?.TargetDataStructure as ILibraryEntryWithSignature) == null)
                {
                    return;
                }
                ((_library?.TargetDataStructure as ILibraryEntryWithSignature)!).InfoSignatureV7 = value;
            }
        }

        protected override string? PublicResourceName => "GenericInfoSignatureV7Public.bin";

        protected override string? PrivateResourceName => "GenericInfoSignatureV7PublicPrivate.bin";

        protected override object? ConvertFromManifestResourceStream(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The whole resource goes into memory so it comes back as one byte array; the
                // incoming stream is not disposed here.
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public override string CreateSignature()
        {
            return CreateSignatureRSATypeB();
        }

        public override bool VerifySignature()
        {
            return VerifySignatureRSATypeB();
        }
    }
}
