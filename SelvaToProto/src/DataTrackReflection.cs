#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SelvaTo.Proto {

  /// <summary>Holder for reflection information generated from data_track.proto</summary>
  public static partial class DataTrackReflection {

    #region Descriptor
    /// <summary>File descriptor for data_track.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The getter does no work of its own. The runtime runs the static constructor before the
      // first access, so a normal read returns the built descriptor. If that constructor threw,
      // every access raises TypeInitializationException rather than returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor below and never changed afterwards, so every caller
    /// shares the same FileDescriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this at most once, before the first use of any static member. Reading
    /// HandleReflection.Descriptor in the argument list forces that class to finish its own setup
    /// first, so the dependency already exists when this descriptor is linked to it.
    /// </summary>
    static DataTrackReflection() {
      // string.Concat joins the fragments in order into one Base64 text, and FromBase64String
      // turns that text into the serialized descriptor bytes. The fragments must stay in order and
      // unchanged, because a moved or edited fragment yields different bytes. Text that is no
      // longer valid Base64 makes FromBase64String throw FormatException, which callers see as
      // TypeInitializationException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChBkYXRhX3RyYWNrLnByb3RvEg1saXZla2l0LnByb3RvGgxoYW5kbGUucHJv",
            "dG8iPQoNRGF0YVRyYWNrSW5mbxIMCgRuYW1lGAEgAigJEgsKA3NpZBgCIAIo",
            "CRIRCgl1c2VzX2UyZWUYAyACKAgiOQoORGF0YVRyYWNrRnJhbWUSDwoHcGF5",
            "bG9hZBgBIAIoDBIWCg51c2VyX3RpbWVzdGFtcBgCIAEoBCJSCg5EYXRhVHJh",
            "Y2tFcnJvchIvCgRjb2RlGAEgAigOMiEubGl2ZWtpdC5wcm90by5EYXRhVHJh",
            "Y2tFcnJvckNvZGUSDwoHbWVzc2FnZRgCIAIoCSJgChVQdWJsaXNoRGF0YVRy",
            "YWNrRXJyb3ISNgoEY29kZRgBIAIoDjIoLmxpdmVraXQucHJvdG8uUHVibGlz",
            "aERhdGFUcmFja0Vycm9yQ29kZRIPCgdtZXNzYWdlGAIgAigJImoKGkxvY2Fs",
            "RGF0YVRyYWNrVHJ5UHVzaEVycm9yEjsKBGNvZGUYASACKA4yLS5saXZla2l0",
            "LnByb3RvLkxvY2FsRGF0YVRyYWNrVHJ5UHVzaEVycm9yQ29kZRIPCgdtZXNz",
            "YWdlGAIgAigJImQKF1N1YnNjcmliZURhdGFUcmFja0Vycm9yEjgKBGNvZGUY",
            "ASACKA4yKi5saXZla2l0LnByb3RvLlN1YnNjcmliZURhdGFUcmFja0Vycm9y",
            "Q29kZRIPCgdtZXNzYWdlGAIgAigJIiAKEERhdGFUcmFja09wdGlvbnMSDAoE",
            "bmFtZRgBIAIoCSKHAQoXUHVibGlzaERhdGFUcmFja1JlcXVlc3QSIAoYbG9j",
            "YWxfcGFydGljaXBhbnRfaGFuZGxlGAEgAigEEjAKB29wdGlvbnMYAiACKAsy",
            "Hy5saXZla2l0LnByb3RvLkRhdGFUcmFja09wdGlvbnMSGAoQcmVxdWVzdF9h",
            "c3luY19pZBgDIAEoBCIsChhQdWJsaXNoRGF0YVRyYWNrUmVzcG9uc2USEAoI",
            "YXN5bmNfaWQYASACKAQiogEKGFB1Ymxpc2hEYXRhVHJhY2tDYWxsYmFjaxIQ",
            "Cghhc3luY19pZBgBIAIoBBIzCgV0cmFjaxgCIAEoCzIiLmxpdmVraXQucHJv",
            "dG8uT3duZWRMb2NhbERhdGFUcmFja0gAEjUKBWVycm9yGAMgASgLMiQubGl2",
            "ZWtpdC5wcm90by5QdWJsaXNoRGF0YVRyYWNrRXJyb3JIAEIICgZyZXN1bHQi",
            "cAoTT3duZWRMb2NhbERhdGFUcmFjaxItCgZoYW5kbGUYASACKAsyHS5saXZl",
            "a2l0LnByb3RvLkZmaU93bmVkSGFuZGxlEioKBGluZm8YAiACKAsyHC5saXZl",
            "a2l0LnByb3RvLkRhdGFUcmFja0luZm8iYgocTG9jYWxEYXRhVHJhY2tUcnlQ",
            "dXNoUmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQSLAoFZnJhbWUYAiAC",
            "KAsyHS5saXZla2l0LnByb3RvLkRhdGFUcmFja0ZyYW1lIlkKHUxvY2FsRGF0",
            "YVRyYWNrVHJ5UHVzaFJlc3BvbnNlEjgKBWVycm9yGAIgASgLMikubGl2ZWtp",
            "dC5wcm90by5Mb2NhbERhdGFUcmFja1RyeVB1c2hFcnJvciI4CiBMb2NhbERh",
            "dGFUcmFja0lzUHVibGlzaGVkUmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASAC",
            "KAQiOQohTG9jYWxEYXRhVHJhY2tJc1B1Ymxpc2hlZFJlc3BvbnNlEhQKDGlz",
            "X3B1Ymxpc2hlZBgBIAIoCCI2Ch5Mb2NhbERhdGFUcmFja1VucHVibGlzaFJl",
            "cXVlc3QSFAoMdHJhY2tfaGFuZGxlGAEgAigEIiEKH0xvY2FsRGF0YVRyYWNr",
            "VW5wdWJsaXNoUmVzcG9uc2UijQEKFE93bmVkUmVtb3RlRGF0YVRyYWNrEi0K",
            "BmhhbmRsZRgBIAIoCzIdLmxpdmVraXQucHJvdG8uRmZpT3duZWRIYW5kbGUS",
            "KgoEaW5mbxgCIAIoCzIcLmxpdmVraXQucHJvdG8uRGF0YVRyYWNrSW5mbxIa",
            "ChJwdWJsaXNoZXJfaWRlbnRpdHkYAyACKAkiRQoUT3duZWREYXRhVHJhY2tT",
            "dHJlYW0SLQoGaGFuZGxlGAEgAigLMh0ubGl2ZWtpdC5wcm90by5GZmlPd25l",
            "ZEhhbmRsZSIwChlEYXRhVHJhY2tTdWJzY3JpYmVPcHRpb25zEhMKC2J1ZmZl",
            "cl9zaXplGAEgASgNIjkKIVJlbW90ZURhdGFUcmFja0lzUHVibGlzaGVkUmVx",
            "dWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQiOgoiUmVtb3RlRGF0YVRyYWNr",
            "SXNQdWJsaXNoZWRSZXNwb25zZRIUCgxpc19wdWJsaXNoZWQYASACKAgiPAoe",
            "UmVtb3RlRGF0YVRyYWNrUGlwZWxpbmVPcHRpb25zEhoKEm1heF9wYXJ0aWFs",
            "X2ZyYW1lcxgBIAEoDSKAAQooUmVtb3RlRGF0YVRyYWNrU2V0UGlwZWxpbmVP",
            "cHRpb25zUmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQSPgoHb3B0aW9u",
            "cxgCIAIoCzItLmxpdmVraXQucHJvdG8uUmVtb3RlRGF0YVRyYWNrUGlwZWxp",
            "bmVPcHRpb25zIisKKVJlbW90ZURhdGFUcmFja1NldFBpcGVsaW5lT3B0aW9u",
            "c1Jlc3BvbnNlImwKGVN1YnNjcmliZURhdGFUcmFja1JlcXVlc3QSFAoMdHJh",
            "Y2tfaGFuZGxlGAEgAigEEjkKB29wdGlvbnMYAiACKAsyKC5saXZla2l0LnBy",
            "b3RvLkRhdGFUcmFja1N1YnNjcmliZU9wdGlvbnMiUQoaU3Vic2NyaWJlRGF0",
            "YVRyYWNrUmVzcG9uc2USMwoGc3RyZWFtGAEgAigLMiMubGl2ZWtpdC5wcm90",
            "by5Pd25lZERhdGFUcmFja1N0cmVhbSIzChpEYXRhVHJhY2tTdHJlYW1SZWFk",
            "UmVxdWVzdBIVCg1zdHJlYW1faGFuZGxlGAEgAigEIlMKG0RhdGFUcmFja1N0",
            "cmVhbVJlYWRSZXNwb25zZRI0Cgllb3NfZXZlbnQYASABKAsyIS5saXZla2l0",
            "LnByb3RvLkRhdGFUcmFja1N0cmVhbUVPUyKwAQoURGF0YVRyYWNrU3RyZWFt",
            "RXZlbnQSFQoNc3RyZWFtX2hhbmRsZRgBIAIoBBJFCg5mcmFtZV9yZWNlaXZl",
            "ZBgCIAEoCzIrLmxpdmVraXQucHJvdG8uRGF0YVRyYWNrU3RyZWFtRnJhbWVS",
            "ZWNlaXZlZEgAEjAKA2VvcxgDIAEoCzIhLmxpdmVraXQucHJvdG8uRGF0YVRy",
            "YWNrU3RyZWFtRU9TSABCCAoGZGV0YWlsIkwKHERhdGFUcmFja1N0cmVhbUZy",
            "YW1lUmVjZWl2ZWQSLAoFZnJhbWUYASACKAsyHS5saXZla2l0LnByb3RvLkRh",
            "dGFUcmFja0ZyYW1lIksKEkRhdGFUcmFja1N0cmVhbUVPUxI1CgVlcnJvchgB",
            "IAEoCzImLmxpdmVraXQucHJvdG8uU3Vic2NyaWJlRGF0YVRyYWNrRXJyb3Iq",
            "hwMKEkRhdGFUcmFja0Vycm9yQ29kZRIhCh1EQVRBX1RSQUNLX0VSUk9SX0NP",
            "REVfVU5LTk9XThAAEigKJERBVEFfVFJBQ0tfRVJST1JfQ09ERV9JTlZBTElE",
            "X0hBTkRMRRABEi4KKkRBVEFfVFJBQ0tfRVJST1JfQ09ERV9EVVBMSUNBVEVf",
            "VFJBQ0tfTkFNRRACEisKJ0RBVEFfVFJBQ0tfRVJST1JfQ09ERV9UUkFDS19V",
            "TlBVQkxJU0hFRBADEiUKIURBVEFfVFJBQ0tfRVJST1JfQ09ERV9CVUZGRVJf",
            "RlVMTBAEEi0KKURBVEFfVFJBQ0tfRVJST1JfQ09ERV9TVUJTQ1JJUFRJT05f",
            "Q0xPU0VEEAUSIwofREFUQV9UUkFDS19FUlJPUl9DT0RFX0NBTkNFTExFRBAG",
            "EigKJERBVEFfVFJBQ0tfRVJST1JfQ09ERV9QUk9UT0NPTF9FUlJPUhAHEiIK",
            "HkRBVEFfVFJBQ0tfRVJST1JfQ09ERV9JTlRFUk5BTBAIKvMDChlQdWJsaXNo",
            "RGF0YVRyYWNrRXJyb3JDb2RlEikKJVBVQkxJU0hfREFUQV9UUkFDS19FUlJP",
            "Ul9DT0RFX1VOS05PV04QABIwCixQVUJMSVNIX0RBVEFfVFJBQ0tfRVJST1Jf",
            "Q09ERV9JTlZBTElEX0hBTkRMRRABEjAKLFBVQkxJU0hfREFUQV9UUkFDS19F",
            "UlJPUl9DT0RFX0RVUExJQ0FURV9OQU1FEAISKQolUFVCTElTSF9EQVRBX1RS",
            "QUNLX0VSUk9SX0NPREVfVElNRU9VVBADEi4KKlBVQkxJU0hfREFUQV9UUkFD",
            "S19FUlJPUl9DT0RFX0RJU0NPTk5FQ1RFRBAEEi0KKVBVQkxJU0hfREFUQV9U",
            "UkFDS19FUlJPUl9DT0RFX05PVF9BTExPV0VEEAUSLgoqUFVCTElTSF9EQVRB",
            "X1RSQUNLX0VSUk9SX0NPREVfSU5WQUxJRF9OQU1FEAYSLworUFVCTElTSF9E",
            "QVRBX1RSQUNLX0VSUk9SX0NPREVfTElNSVRfUkVBQ0hFRBAHEjAKLFBVQkxJ",
            "U0hfREFUQV9UUkFDS19FUlJPUl9DT0RFX1BST1RPQ09MX0VSUk9SEAgSKgom",
            "UFVCTElTSF9EQVRBX1RSQUNLX0VSUk9SX0NPREVfSU5URVJOQUwQCSqvAgoe",
            "TG9jYWxEYXRhVHJhY2tUcnlQdXNoRXJyb3JDb2RlEjAKLExPQ0FMX0RBVEFf",
            "VFJBQ0tfVFJZX1BVU0hfRVJST1JfQ09ERV9VTktOT1dOEAASNwozTE9DQUxf",
            "REFUQV9UUkFDS19UUllfUFVTSF9FUlJPUl9DT0RFX0lOVkFMSURfSEFORExF",
            "EAESOgo2TE9DQUxfREFUQV9UUkFDS19UUllfUFVTSF9FUlJPUl9DT0RFX1RS",
            "QUNLX1VOUFVCTElTSEVEEAISMwovTE9DQUxfREFUQV9UUkFDS19UUllfUFVT",
            "SF9FUlJPUl9DT0RFX1FVRVVFX0ZVTEwQAxIxCi1MT0NBTF9EQVRBX1RSQUNL",
            "X1RSWV9QVVNIX0VSUk9SX0NPREVfSU5URVJOQUwQBCrwAgobU3Vic2NyaWJl",
            "RGF0YVRyYWNrRXJyb3JDb2RlEisKJ1NVQlNDUklCRV9EQVRBX1RSQUNLX0VS",
            "Uk9SX0NPREVfVU5LTk9XThAAEjIKLlNVQlNDUklCRV9EQVRBX1RSQUNLX0VS",
            "Uk9SX0NPREVfSU5WQUxJRF9IQU5ETEUQARIvCitTVUJTQ1JJQkVfREFUQV9U",
            "UkFDS19FUlJPUl9DT0RFX1VOUFVCTElTSEVEEAISKwonU1VCU0NSSUJFX0RB",
            "VEFfVFJBQ0tfRVJST1JfQ09ERV9USU1FT1VUEAMSMAosU1VCU0NSSUJFX0RB",
            "VEFfVFJBQ0tfRVJST1JfQ09ERV9ESVNDT05ORUNURUQQBBIyCi5TVUJTQ1JJ",
            "QkVfREFUQV9UUkFDS19FUlJPUl9DT0RFX1BST1RPQ09MX0VSUk9SEAUSLAoo",
            "U1VCU0NSSUJFX0RBVEFfVFJBQ0tfRVJST1JfQ09ERV9JTlRFUk5BTBAGQhCq",
            "Ag1MaXZlS2l0LlByb3Rv"));
      // FromGeneratedCode parses the bytes, links them to the dependency array and attaches the C#
      // types. The outer GeneratedClrTypeInfo lists the four enum types, null for extensions, then
      // 32 message entries, each with its type and static Parser. The library pairs entries with
      // the descriptor's enums and messages by position, and each property-name array with that
      // message's fields by position, so reordering either breaks the mapping. The fourth argument
      // names oneofs: Result for PublishDataTrackCallback and Detail for DataTrackStreamEvent. Two
      // response entries pass null property names, as those messages expose no field properties.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::SelvaTo.Proto.HandleReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::SelvaTo.Proto.DataTrackErrorCode), typeof(global::SelvaTo.Proto.PublishDataTrackErrorCode), typeof(global::SelvaTo.Proto.LocalDataTrackTryPushErrorCode), typeof(global::SelvaTo.Proto.SubscribeDataTrackErrorCode), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackInfo), global::SelvaTo.Proto.DataTrackInfo.Parser, new[]{ "Name", "Sid", "UsesE2Ee" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackFrame), global::SelvaTo.Proto.DataTrackFrame.Parser, new[]{ "Payload", "UserTimestamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackError), global::SelvaTo.Proto.DataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.PublishDataTrackError), global::SelvaTo.Proto.PublishDataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackTryPushError), global::SelvaTo.Proto.LocalDataTrackTryPushError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.SubscribeDataTrackError), global::SelvaTo.Proto.SubscribeDataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackOptions), global::SelvaTo.Proto.DataTrackOptions.Parser, new[]{ "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.PublishDataTrackRequest), global::SelvaTo.Proto.PublishDataTrackRequest.Parser, new[]{ "LocalParticipantHandle", "Options", "RequestAsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.PublishDataTrackResponse), global::SelvaTo.Proto.PublishDataTrackResponse.Parser, new[]{ "AsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.PublishDataTrackCallback), global::SelvaTo.Proto.PublishDataTrackCallback.Parser, new[]{ "AsyncId", "Track", "Error" }, new[]{ "Result" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.OwnedLocalDataTrack), global::SelvaTo.Proto.OwnedLocalDataTrack.Parser, new[]{ "Handle", "Info" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackTryPushRequest), global::SelvaTo.Proto.LocalDataTrackTryPushRequest.Parser, new[]{ "TrackHandle", "Frame" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackTryPushResponse), global::SelvaTo.Proto.LocalDataTrackTryPushResponse.Parser, new[]{ "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackIsPublishedRequest), global::SelvaTo.Proto.LocalDataTrackIsPublishedRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackIsPublishedResponse), global::SelvaTo.Proto.LocalDataTrackIsPublishedResponse.Parser, new[]{ "IsPublished" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackUnpublishRequest), global::SelvaTo.Proto.LocalDataTrackUnpublishRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.LocalDataTrackUnpublishResponse), global::SelvaTo.Proto.LocalDataTrackUnpublishResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.OwnedRemoteDataTrack), global::SelvaTo.Proto.OwnedRemoteDataTrack.Parser, new[]{ "Handle", "Info", "PublisherIdentity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.OwnedDataTrackStream), global::SelvaTo.Proto.OwnedDataTrackStream.Parser, new[]{ "Handle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackSubscribeOptions), global::SelvaTo.Proto.DataTrackSubscribeOptions.Parser, new[]{ "BufferSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.RemoteDataTrackIsPublishedRequest), global::SelvaTo.Proto.RemoteDataTrackIsPublishedRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.RemoteDataTrackIsPublishedResponse), global::SelvaTo.Proto.RemoteDataTrackIsPublishedResponse.Parser, new[]{ "IsPublished" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.RemoteDataTrackPipelineOptions), global::SelvaTo.Proto.RemoteDataTrackPipelineOptions.Parser, new[]{ "MaxPartialFrames" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.RemoteDataTrackSetPipelineOptionsRequest), global::SelvaTo.Proto.RemoteDataTrackSetPipelineOptionsRequest.Parser, new[]{ "TrackHandle", "Options" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.RemoteDataTrackSetPipelineOptionsResponse), global::SelvaTo.Proto.RemoteDataTrackSetPipelineOptionsResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.SubscribeDataTrackRequest), global::SelvaTo.Proto.SubscribeDataTrackRequest.Parser, new[]{ "TrackHandle", "Options" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.SubscribeDataTrackResponse), global::SelvaTo.Proto.SubscribeDataTrackResponse.Parser, new[]{ "Stream" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackStreamReadRequest), global::SelvaTo.Proto.DataTrackStreamReadRequest.Parser, new[]{ "StreamHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackStreamReadResponse), global::SelvaTo.Proto.DataTrackStreamReadResponse.Parser, new[]{ "EosEvent" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackStreamEvent), global::SelvaTo.Proto.DataTrackStreamEvent.Parser, new[]{ "StreamHandle", "FrameReceived", "Eos" }, new[]{ "Detail" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackStreamFrameReceived), global::SelvaTo.Proto.DataTrackStreamFrameReceived.Parser, new[]{ "Frame" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelvaTo.Proto.DataTrackStreamEOS), global::SelvaTo.Proto.DataTrackStreamEOS.Parser, new[]{ "Error" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
