/*
 * Gives managed code access over JNI to a Java enum with the constants DEFAULT, NOT_VALID and
 * VALID. Each property resolves the class through class_ref, caches a field ID on first use and
 * wraps the constant returned by Java. ValueOf and Values invoke the enum's static Java methods in
 * the same way. Unlike the checkout mode enums, this type has no Parcelable members.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Oppwa.Mobile.Connect.Checkout.Meta
{
	[global::Android.Runtime.Register ("com/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult", DoNotGenerateAcw=true)]
	public sealed class CheckoutValidationResult : global::Java.Lang.Enum {


		/// <summary>
		/// Cached field ID for DEFAULT; IntPtr.Zero marks it as not yet looked up.
		/// </summary>
		static IntPtr DEFAULT_jfieldId;

		[global::Android.Runtime.Register ("DEFAULT")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult Default {
			get {
				if (DEFAULT_jfieldId == IntPtr.Zero)
					DEFAULT_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DEFAULT", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;");
				// The wrapper owns the local reference from GetStaticObjectField through
				// TransferLocalRef, so no cleanup is needed here.
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult> (JNIEnv.GetStaticObjectField (class_ref, DEFAULT_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr NOT_VALID_jfieldId;

		[global::Android.Runtime.Register ("NOT_VALID")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult NotValid {
			get {
				if (NOT_VALID_jfieldId == IntPtr.Zero)
					NOT_VALID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "NOT_VALID", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;");
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult> (JNIEnv.GetStaticObjectField (class_ref, NOT_VALID_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr VALID_jfieldId;

		[global::Android.Runtime.Register ("VALID")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult Valid {
			get {
				if (VALID_jfieldId == IntPtr.Zero)
					VALID_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "VALID", "Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;");
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult> (JNIEnv.GetStaticObjectField (class_ref, VALID_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Receives the resolved class reference from FindClass on the first class_ref read, and
		/// every member then reuses it.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CheckoutValidationResult); }
		}

		/// <summary>
		/// Only the runtime uses this to wrap references to this Java enum, so managed code cannot
		/// create values outside the three Java constants.
		/// </summary>
		internal CheckoutValidationResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_valueOf_Ljava_lang_String_;
		[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;", "")]
		public static unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult ValueOf (string p0)
		{
			if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
				id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;");
			// The local string reference made from p0 is deleted in the finally block, whether or
			// not valueOf throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// For example, "NOT_VALID" yields the constant that NotValid also reads, while an
				// unmatched name raises an IllegalArgumentException from Java's enum valueOf.
				var __rsval = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				return __rsval;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static IntPtr id_values;
		[global::Android.Runtime.Register ("values", "()[Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;", "")]
		public static global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult[] Values ()
		{
			if (id_values == IntPtr.Zero)
				id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;");
			// Values converts the Java array into a managed array of wrappers, one per constant,
			// with GetArray taking ownership of the array reference.
			return (global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult));
		}
	}
}
