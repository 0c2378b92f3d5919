/*
 * Exposes a Java enum with the constants ALWAYS, FOR_STORED_CARDS and NEVER to managed code
 * through JNI, together with the enum's Parcelable members. Every member first resolves the Java
 * class through class_ref. It then looks up a field or method ID once, caches it in a static
 * IntPtr, and uses it to read a static field or invoke a Java method. The Java side returns local
 * references, which Java.Lang.Object.GetObject or JNIEnv.GetArray wraps and takes ownership of.
 * Managed code never builds instances itself: they appear only when the runtime wraps references
 * handed back by Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Oppwa.Mobile.Connect.Checkout.Meta
{
	[global::Android.Runtime.Register ("com/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode", DoNotGenerateAcw=true)]
	public sealed class CheckoutSkipCVVMode : global::Java.Lang.Enum, global::Android.OS.IParcelable {


		/// <summary>
		/// Cached JNI field ID for ALWAYS, where IntPtr.Zero means it has not been looked up yet;
		/// nothing in this class ever clears it once it is set.
		/// </summary>
		static IntPtr ALWAYS_jfieldId;

		[global::Android.Runtime.Register ("ALWAYS")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode Always {
			get {
				// The lookup runs only on the first read, and the type signature string must match
				// the Java field's declared type or GetStaticFieldID fails.
				if (ALWAYS_jfieldId == IntPtr.Zero)
					ALWAYS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "ALWAYS", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
				// TransferLocalRef gives the wrapper ownership of the local reference returned by
				// GetStaticObjectField, so no DeleteLocalRef follows here.
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode> (JNIEnv.GetStaticObjectField (class_ref, ALWAYS_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached ID of the Parcelable CREATOR field, the object Android's Parcel machinery uses to
		/// read these constants back out of a Parcel.
		/// </summary>
		static IntPtr CREATOR_jfieldId;

		[global::Android.Runtime.Register ("CREATOR")]
		public static global::Android.OS.IParcelableCreator Creator {
			get {
				if (CREATOR_jfieldId == IntPtr.Zero)
					CREATOR_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CREATOR", "Landroid/os/Parcelable$Creator;");
				// The Java field is declared as Parcelable$Creator, so it is wrapped as
				// IParcelableCreator rather than as this enum type.
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelableCreator> (JNIEnv.GetStaticObjectField (class_ref, CREATOR_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr FOR_STORED_CARDS_jfieldId;

		[global::Android.Runtime.Register ("FOR_STORED_CARDS")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode ForStoredCards {
			get {
				if (FOR_STORED_CARDS_jfieldId == IntPtr.Zero)
					FOR_STORED_CARDS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "FOR_STORED_CARDS", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode> (JNIEnv.GetStaticObjectField (class_ref, FOR_STORED_CARDS_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr NEVER_jfieldId;

		[global::Android.Runtime.Register ("NEVER")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode Never {
			get {
				if (NEVER_jfieldId == IntPtr.Zero)
					NEVER_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "NEVER", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode> (JNIEnv.GetStaticObjectField (class_ref, NEVER_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Holds the global class reference once FindClass has resolved it; FindClass fills it
		/// through the ref argument, so later reads of class_ref reuse it instead of searching
		/// again.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode", ref java_class_handle);
			}
		}

		/// <summary>
		/// Reports to the Java.Lang.Object base which Java class this wrapper stands for, paired
		/// with ThresholdType below.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CheckoutSkipCVVMode); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference; there is no public constructor,
		/// so instances come only from the static members or from values Java returns.
		/// </summary>
		internal CheckoutSkipCVVMode (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_describeContents;
		[global::Android.Runtime.Register ("describeContents", "()I", "")]
		public int DescribeContents ()
		{
			if (id_describeContents == IntPtr.Zero)
				id_describeContents = JNIEnv.GetMethodID (class_ref, "describeContents", "()I");
			// Invokes the Java instance method on this object's Handle and passes its int result
			// through unchanged.
			return JNIEnv.CallIntMethod (Handle, id_describeContents);
		}

		static IntPtr id_getByName_Ljava_lang_String_;
		[global::Android.Runtime.Register ("getByName", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;", "")]
		public static unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode GetByName (string p0)
		{
			if (id_getByName_Ljava_lang_String_ == IntPtr.Zero)
				id_getByName_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "getByName", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
			// NewString creates a Java string local reference from p0, and the finally block
			// deletes it even when the Java call throws, so repeated calls do not pile up local
			// references.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// stackalloc puts the single argument slot on the stack, so it lives only until
				// the method returns and needs no freeing.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				var __rsval = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getByName_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				return __rsval;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static IntPtr id_valueOf_Ljava_lang_String_;
		[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;", "")]
		public static unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode ValueOf (string p0)
		{
			if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
				id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
			// The standard Java enum valueOf needs the exact constant name: for example "NEVER"
			// yields the same Java constant as Never, while a name matching no constant raises an
			// IllegalArgumentException from Java.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				var __rsval = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				return __rsval;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static IntPtr id_values;
		[global::Android.Runtime.Register ("values", "()[Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;", "")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode[] Values ()
		{
			if (id_values == IntPtr.Zero)
				id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSkipCVVMode;");
			// GetArray copies the Java array into a managed array holding one wrapper per
			// constant, and TransferLocalRef lets it release the array's local reference
			// afterward.
			return (global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSkipCVVMode));
		}

		static IntPtr id_writeToParcel_Landroid_os_Parcel_I;
		[global::Android.Runtime.Register ("writeToParcel", "(Landroid/os/Parcel;I)V", "")]
		public  unsafe void WriteToParcel (global::Android.OS.Parcel p0, [global::Android.Runtime.GeneratedEnum] global::Android.OS.ParcelableWriteFlags p1)
		{
			if (id_writeToParcel_Landroid_os_Parcel_I == IntPtr.Zero)
				id_writeToParcel_Landroid_os_Parcel_I = JNIEnv.GetMethodID (class_ref, "writeToParcel", "(Landroid/os/Parcel;I)V");
			// Two slots match the "(Landroid/os/Parcel;I)V" signature: first the parcel, then the
			// flags cast to int, since JNI carries the flags as a plain I.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue ((int) p1);
			JNIEnv.CallVoidMethod (Handle, id_writeToParcel_Landroid_os_Parcel_I, __args);
			// Keeps the Parcel wrapper reachable until the JNI call returns, so its handle cannot
			// be finalized while Java is still writing into it.
			global::System.GC.KeepAlive (p0);
		}
	}
}
