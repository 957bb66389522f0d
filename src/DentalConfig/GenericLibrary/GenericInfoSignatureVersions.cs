/*
 * Defines six versions of an info signature over a library entry. Each class fixes three things: a
 * version number, which signature field of the entry's target data it reads and writes, and the
 * names of a public and a "PublicPrivate" resource. Everything else is inherited from
 * GenericInfoSignatureBase<T>. Versions 1 to 3 use .xml resource names and add nothing more.
 * Versions 4 to 6 use .bin names, turn the resource stream into a raw byte array, and route
 * creating and checking the signature to the base class's RSATypeB methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Xps;
using System.Xml.Schema;
using System.Windows.Media.Media3D;
using PdfSharp.Pdf;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Version 1 keeps its signature in InfoSignature. It overrides no conversion, create or verify
    /// method, so those behave exactly as the base class defines them.
    /// </summary>
    public sealed class GenericInfoSignatureV1<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV1(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 1;
        /// <summary>
        /// When TargetDataStructure does not implement ILibraryEntryWithSignature, the getter
        /// returns null and the setter silently drops the value. A set followed by a get then
        /// yields null.
        /// </summary>
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignature;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignature = value; }
        }
        /// <summary>
        /// Apart from Version and the signature field, these two names are the only per-version
        /// differences in V1 to V3.
        /// </summary>
        protected override string PublicResourceName => "GenericInfoSignatureV1Public.xml";
        protected override string PrivateResourceName => "GenericInfoSignatureV1PublicPrivate.xml";
    }



    /// <summary>
    /// Version 2 follows the V1 pattern exactly but uses InfoSignatureV2 and the V2 resource names.
    /// </summary>
    public sealed class GenericInfoSignatureV2<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV2(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 2;
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV2;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignatureV2 = value;  }
        }
        protected override string PublicResourceName => "GenericInfoSignatureV2Public.xml";
        protected override string PrivateResourceName => "GenericInfoSignatureV2PublicPrivate.xml";
    }




    /// <summary>
    /// Version 3 follows the V1 pattern exactly but uses InfoSignatureV3 and the V3 resource names.
    /// </summary>
    public sealed class GenericInfoSignatureV3<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV3(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 3;
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV3;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignatureV3 = value;  }
        }
        protected override string PublicResourceName => "GenericInfoSignatureV3Public.xml";
        protected override string PrivateResourceName => "GenericInfoSignatureV3PublicPrivate.xml";
    }



    /// <summary>
    /// V4 looks almost completly identical to GenericInfoSignatureV5, the only difference between these are that:
    ///
    /// 1) V4 uses a (...)/Resources/GenericInfoSignatureV4Public.bin -file embedded as stream,
    ///    V5 uses a (...)/Resources/GenericInfoSignatureV5Public.bin -file embedded as stream.
    ///
    /// 2) V4 stores this in the InfoSignatureV4 field,
    ///    V5 stores this in the InfoSignatureV5 field.
    /// </summary>
    public sealed class GenericInfoSignatureV4<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV4(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 4;
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV4;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignatureV4 = value; } }
        protected override string PublicResourceName => "GenericInfoSignatureV4Public.bin";
        protected override string PrivateResourceName => "GenericInfoSignatureV4PublicPrivate.bin";

        /// <summary>
        /// Copies the stream from its current position to the end into memory and returns the bytes
        /// as a byte[] typed as object. The caller's stream is not disposed here. The MemoryStream
        /// is disposed on return, which is harmless because ToArray has already copied the bytes.
        /// </summary>
        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            using var memStream = new MemoryStream();
            stream.CopyTo(memStream);
            return memStream.ToArray();
        }


        /// <summary>
        /// Overrides the base default so this version signs through CreateSignatureRSATypeB.
        /// </summary>
        public override string CreateSignature()
        {
            return CreateSignatureRSATypeB();
        }

        /// <summary>
        /// Verification uses the matching RSATypeB path, so create and verify stay on the same
        /// scheme.
        /// </summary>
        public override bool VerifySignature()
        {
            return VerifySignatureRSATypeB();
        }
    }



    /// <summary>
    /// V4 looks almost completly identical to GenericInfoSignatureV5, the only difference between these are that:
    ///
    /// 1) V4 uses a (...)/Resources/GenericInfoSignatureV4Public.bin -file embedded as stream,
    ///    V5 uses a (...)/Resources/GenericInfoSignatureV5Public.bin -file embedded as stream.
    ///
    /// 2) V4 stores this in the InfoSignatureV4 field,
    ///    V5 stores this in the InfoSignatureV5 field.
    /// </summary>
    public sealed class GenericInfoSignatureV5<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV5(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 5;
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV5;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignatureV5 = value;  } }
        protected override string PublicResourceName => "GenericInfoSignatureV5Public.bin";
        protected override string PrivateResourceName => "GenericInfoSignatureV5PublicPrivate.bin";

        /// <summary>
        /// Identical to the V4 and V6 conversion; a change to one of the three should be mirrored
        /// in the others.
        /// </summary>
        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            using var memStream = new MemoryStream();
            stream.CopyTo(memStream);
            return memStream.ToArray();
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




    /// <summary>
    /// Same as V5, but uses the GenericInfoSignatureV6 resources and stores this in the InfoSignatureV6 field.
    /// </summary>
    public sealed class GenericInfoSignatureV6<T> : GenericInfoSignatureBase<T> where T : class
    {
        public GenericInfoSignatureV6(GenericLibraryEntry<T> library) : base(library) { }

        public override uint Version => 6;
        /// <summary>
        /// Getter and setter behave like V1's, including the null and no-op case, but target
        /// InfoSignatureV6.
        /// </summary>
        public override string Signature { get => (_library.TargetDataStructure as ILibraryEntryWithSignature)?.InfoSignatureV6;
                                           set { if (_library.TargetDataStructure is ILibraryEntryWithSignature should) should.InfoSignatureV6 = value; } }
        protected override string PublicResourceName => "GenericInfoSignatureV6Public.bin";
        protected override string PrivateResourceName => "GenericInfoSignatureV6PublicPrivate.bin";

        /// <summary>
        /// Returns the whole remaining resource stream as a byte array, the same way as V4 and V5.
        /// </summary>
        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            using var memStream = new MemoryStream();
            stream.CopyTo(memStream);
            return memStream.ToArray();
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
