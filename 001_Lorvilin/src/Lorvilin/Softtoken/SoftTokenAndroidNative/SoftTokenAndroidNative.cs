/*
 * Wraps a Java soft-token class so managed code can create it from an Android Context and call its
 * four members through JNI. Each managed member calls the Java method virtually by a key of name
 * and signature through the shared _members table. Each member also has a static handler factory
 * that builds a callback delegate the first time it is asked and caches it, so Java can call a
 * managed override. The n_ callbacks find the managed wrapper for Java's this reference, call the
 * managed member and convert any string result back into a Java string.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Lorvilin.Softtoken.SoftTokenAndroidNative {

	// Metadata.xml XPath class reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']"
	[global::Android.Runtime.Register ("lorvilin/softtoken/SoftTokenAndroidNative/SoftTokenAndroidNative", DoNotGenerateAcw=true)]
	public class SoftTokenAndroidNative : global::Java.Lang.Object {
		// Metadata.xml XPath method reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']/method[@name='GetLegacyTokenCount' and count(parameter)=0]"
		public virtual unsafe int LegacyTokenCount {
			// Ties the getter to the Java method name, its signature for a no-argument int method,
			// and the handler factory below.
			[global::Android.Runtime.Register ("GetLegacyTokenCount", "()I", "GetGetLegacyTokenCountHandler")]
			get {
				// The key is the name, a dot and the JNI signature; _members resolves the Java
				// method from it.
				return _members.InstanceMethods.InvokeVirtualInt32Method ("GetLegacyTokenCount.()I", this, null);
			}
		}

		/// <summary>
		/// Stays null until the handler factory is first asked for it; afterwards the same delegate
		/// is returned.
		/// </summary>
		static Delegate cb_GetLegacyTokenCount;
		static Delegate GetGetLegacyTokenCountHandler ()
		{
			if (cb_GetLegacyTokenCount == null)
				cb_GetLegacyTokenCount = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetLegacyTokenCount);
			return cb_GetLegacyTokenCount;
		}

		static int n_GetLegacyTokenCount (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because the this reference belongs to the JNI caller; the wrapper must
			// not delete it.
			global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative __this = global::Java.Lang.Object.GetObject<global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reading the virtual property lets a managed override supply the value returned to
			// Java.
			return __this.LegacyTokenCount;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']/method[@name='GetLegacyToken' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("GetLegacyToken", "(I)Ljava/lang/String;", "GetGetLegacyToken_IHandler")]
		public virtual unsafe string GetLegacyToken (int p0)
		{
			// The signature takes one int and returns java.lang.String, matching the Register
			// attribute above.
			const string __id = "GetLegacyToken.(I)Ljava/lang/String;";

			// A one-slot stack array is enough for the single int and lives only for this call.
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			// TransferLocalRef lets GetString release the returned local reference after copying
			// its text, so nothing leaks per call.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_GetLegacyToken_I;
		static Delegate GetGetLegacyToken_IHandler ()
		{
			if (cb_GetLegacyToken_I == null)
				cb_GetLegacyToken_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_GetLegacyToken_I);
			return cb_GetLegacyToken_I;
		}

		/// <summary>
		/// The int from Java is passed unchanged to the managed method, so an override sees the
		/// same index.
		/// </summary>
		static IntPtr n_GetLegacyToken_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative __this = global::Java.Lang.Object.GetObject<global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString creates a Java string whose reference becomes this callback's return value
			// to Java.
			return JNIEnv.NewString (__this.GetLegacyToken (p0));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']/method[@name='GutenTag' and count(parameter)=0]"
		[global::Android.Runtime.Register ("GutenTag", "()Ljava/lang/String;", "GetGutenTagHandler")]
		public virtual unsafe string GutenTag ()
		{
			const string __id = "GutenTag.()Ljava/lang/String;";

			// Same pattern as GetLegacyToken but without arguments, so null is passed in place of
			// an argument array.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_GutenTag;
		static Delegate GetGutenTagHandler ()
		{
			if (cb_GutenTag == null)
				cb_GutenTag = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GutenTag);
			return cb_GutenTag;
		}

		static IntPtr n_GutenTag (IntPtr jnienv, IntPtr native__this)
		{
			global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative __this = global::Java.Lang.Object.GetObject<global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.GutenTag ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']/method[@name='ObtainDebug' and count(parameter)=0]"
		[global::Android.Runtime.Register ("ObtainDebug", "()Ljava/lang/String;", "GetObtainDebugHandler")]
		public virtual unsafe string ObtainDebug ()
		{
			const string __id = "ObtainDebug.()Ljava/lang/String;";

			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_ObtainDebug;
		static Delegate GetObtainDebugHandler ()
		{
			if (cb_ObtainDebug == null)
				cb_ObtainDebug = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ObtainDebug);
			return cb_ObtainDebug;
		}

		static IntPtr n_ObtainDebug (IntPtr jnienv, IntPtr native__this)
		{
			global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative __this = global::Java.Lang.Object.GetObject<global::Lorvilin.Softtoken.SoftTokenAndroidNative.SoftTokenAndroidNative> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ObtainDebug ());
		}

		/// <summary>
		/// Built once for the type and shared by every member and constructor here; the class name
		/// must match the Register attribute.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members =
			new global::Android.Runtime.XAPeerMembers ("lorvilin/softtoken/SoftTokenAndroidNative/SoftTokenAndroidNative", typeof (SoftTokenAndroidNative));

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
		/// Only wraps an existing Java object; no Java constructor runs.
		/// </summary>
		protected SoftTokenAndroidNative (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='lorvilin.softtoken.SoftTokenAndroidNative']/class[@name='SoftTokenAndroidNative']/constructor[@name='SoftTokenAndroidNative' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe SoftTokenAndroidNative (global::Android.Content.Context p0)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already set, the Java object exists and the Java constructor must not
			// run a second time.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Landroid/content/Context;)V";

			var __args = stackalloc JniArgumentValue [1];
			// A null Context is passed as a null JNI reference; otherwise its current handle is
			// passed with no new reference created.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			// Keeps the Context reachable until FinishCreateInstance has returned, so its handle
			// stays valid throughout the Java constructor.
			GC.KeepAlive (p0);
		}

	}
}
