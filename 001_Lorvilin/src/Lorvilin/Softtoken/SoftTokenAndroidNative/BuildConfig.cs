/*
 * Exposes the Java build configuration class to managed code. Most values are constants fixed at
 * compile time, while Debug is read from the Java static field on every access. The static
 * _members table is created once for the type. It supplies the class handle, the two threshold
 * overrides and the JNI calls made by the default constructor.
 */
using System;

namespace Lorvilin.Softtoken.SoftTokenAndroidNative {
	[global::Android.Runtime.Register ("lorvilin/softtoken/SoftTokenAndroidNative/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {
		// The following are fields from: lorvilin/softtoken/SoftTokenAndroidNative/BuildConfig
		[global::Android.Runtime.Register ("DEBUG")]
		public static bool Debug {
			get {
				// The key is the Java field name joined to its JNI type code, Z for boolean; the
				// value is fetched through JNI on each get and is not cached.
				return _members.StaticFields.GetBooleanValue ("DEBUG.Z");
			}
		}

		/// <summary>
		/// As const values these are copied into each calling assembly when it compiles, so callers
		/// see a change only after they are rebuilt.
		/// </summary>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = "lorvilin.softtoken.SoftTokenAndroidNative";

		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = "debug";

		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = "";

		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = 1;

		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = "1.0";

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Wraps an existing Java instance; transfer says whether this wrapper takes over the given
		/// reference.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Static and shared by every member above, so it is initialised before any of them first
		/// reads it.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members =
			new global::Android.Runtime.XAPeerMembers ("lorvilin/softtoken/SoftTokenAndroidNative/BuildConfig", typeof (BuildConfig));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe BuildConfig ()
			: base (IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means the Java object already exists, and creating another would
			// orphan it.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			// The order matters: the Java object is started, its local reference is handed to this
			// wrapper, and only then does FinishCreateInstance complete construction with the same
			// signature.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			SetHandle (__r.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

	}
}
