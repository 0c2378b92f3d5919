/*
 * Wraps a Java CardBrandInfo object so managed code can read and change its card brand settings
 * and pass it through Android parcels. The settings are CVV length and mode, the detection,
 * pattern and validation strings, and flags for optional expiry date, Luhn check and mobile phone.
 * Each member calls the matching Java method over JNI on Handle, the Java instance reference held
 * by the Java.Lang.Object base. Method and field IDs are looked up through class_ref on first use
 * and kept in static fields, so later calls skip the lookup. Setters return the CardBrandInfo the
 * Java setter hands back, wrapped as a managed object. String arguments become temporary Java
 * strings that are freed after each call.
 */
using System;
using Android.Runtime;

namespace Com.Oppwa.Mobile.Connect.Payment {
	/// <summary>
	/// Binds this managed class to the Java class named here; DoNotGenerateAcw tells the build not
	/// to emit a Java wrapper class for it, because the Java class already exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/oppwa/mobile/connect/payment/CardBrandInfo", DoNotGenerateAcw=true)]
	public sealed class CardBrandInfo : global::Java.Lang.Object, global::Android.OS.IParcelable {
		/// <summary>
		/// Field ID of the static Java CREATOR field; zero until Creator is first read, then
		/// reused.
		/// </summary>
		static IntPtr CREATOR_jfieldId;
		/// <summary>
		/// Class handle filled in by JNIEnv.FindClass through the ref argument in class_ref; zero
		/// until the first lookup.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Cached JNI method IDs, one per bound Java member; each stays zero until the member using
		/// it first runs and then keeps the ID for every later call.
		/// </summary>
		static IntPtr id_ctor;
		static IntPtr id_getCvvLength;
		static IntPtr id_getCvvMode;
		static IntPtr id_getDetection;
		static IntPtr id_isExpiryDateOptional;
		static IntPtr id_isLuhnCheckRequired;
		static IntPtr id_isMobilePhoneRequired;
		static IntPtr id_getPattern;
		static IntPtr id_getValidation;
		static IntPtr id_describeContents;
		/// <summary>
		/// Setter IDs carry the parameter type in their names, such as _I for int, _Z for boolean
		/// and _Ljava_lang_String_ for a string.
		/// </summary>
		static IntPtr id_setCvvLength_I;
		static IntPtr id_setCvvMode_Lcom_oppwa_mobile_connect_payment_CVVMode_;
		static IntPtr id_setDetection_Ljava_lang_String_;
		static IntPtr id_setExpiryDateOptional_Z;
		static IntPtr id_setLuhnCheckRequired_Z;
		static IntPtr id_setMobilePhoneRequired_Z;
		static IntPtr id_setPattern_Ljava_lang_String_;
		static IntPtr id_setValidation_Ljava_lang_String_;
		static IntPtr id_writeToParcel_Landroid_os_Parcel_I;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/field[@name='CREATOR']"
		[Register ("CREATOR")]
		public static global::Android.OS.IParcelableCreator? Creator {
			get {
				// Only the field ID is cached; the field value is fetched on every access, and
				// TransferLocalRef hands the local reference to the returned wrapper.
				if (CREATOR_jfieldId == IntPtr.Zero)
					CREATOR_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CREATOR", "Landroid/os/Parcelable$Creator;");
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelableCreator> (JNIEnv.GetStaticObjectField (class_ref, CREATOR_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Returns the stored java_class_handle once set; on the first call FindClass resolves the
		/// class by its JNI name and stores the handle there. It hides the base member of the same
		/// name.
		/// </summary>
		internal static new nint class_ref {
			get {
				return JNIEnv.FindClass ("com/oppwa/mobile/connect/payment/CardBrandInfo", ref java_class_handle);
			}
		}

		/// <summary>
		/// Tells the Java.Lang.Object base which Java class this wrapper stands for.
		/// </summary>
		protected override nint ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Tells the base which managed type pairs with that Java class.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (CardBrandInfo); }
		}

		/// <summary>
		/// Used when an existing Java reference is wrapped, such as a setter result passed to
		/// GetObject; transfer says how the base treats that reference.
		/// </summary>
		internal CardBrandInfo (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/constructor[@name='CardBrandInfo' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe CardBrandInfo () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means a Java instance is already attached, so no second one is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				if (GetType () != typeof (CardBrandInfo)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V", new JValue[]{}),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V", new JValue[]{});
					return;
				}

				// Looks up the no-argument constructor "()V" once, allocates the Java object and
				// attaches it with SetHandle, then FinishCreateInstance runs the constructor on
				// that object.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor, new JValue[]{}),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor, new JValue[]{});
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='getCvvLength' and count(parameter)=0]"
		public unsafe int CvvLength {
			[Register ("getCvvLength", "()I", "")]
			get {
				// "()I" means no arguments and an int result, which CallIntMethod returns
				// directly.
				if (id_getCvvLength == IntPtr.Zero)
					id_getCvvLength = JNIEnv.GetMethodID (class_ref, "getCvvLength", "()I");

				return JNIEnv.CallIntMethod  (Handle, id_getCvvLength);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='getCvvMode' and count(parameter)=0]"
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CVVMode CvvMode {
			[Register ("getCvvMode", "()Lcom/oppwa/mobile/connect/payment/CVVMode;", "")]
			get {
				// The result is a Java CVVMode object, so it is wrapped with GetObject and the
				// wrapper takes over the local reference.
				if (id_getCvvMode == IntPtr.Zero)
					id_getCvvMode = JNIEnv.GetMethodID (class_ref, "getCvvMode", "()Lcom/oppwa/mobile/connect/payment/CVVMode;");
				try {
					return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CVVMode> (JNIEnv.CallObjectMethod  (Handle, id_getCvvMode), JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='getDetection' and count(parameter)=0]"
		public unsafe string? Detection {
			[Register ("getDetection", "()Ljava/lang/String;", "")]
			get {
				// GetString copies the returned Java string into a .NET string; TransferLocalRef
				// lets it release the local reference afterwards.
				if (id_getDetection == IntPtr.Zero)
					id_getDetection = JNIEnv.GetMethodID (class_ref, "getDetection", "()Ljava/lang/String;");
				try {
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getDetection), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='isExpiryDateOptional' and count(parameter)=0]"
		public unsafe bool IsExpiryDateOptional {
			[Register ("isExpiryDateOptional", "()Z", "")]
			get {
				// "()Z" means no arguments and a boolean result, read with CallBooleanMethod.
				if (id_isExpiryDateOptional == IntPtr.Zero)
					id_isExpiryDateOptional = JNIEnv.GetMethodID (class_ref, "isExpiryDateOptional", "()Z");

				return JNIEnv.CallBooleanMethod  (Handle, id_isExpiryDateOptional);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='isLuhnCheckRequired' and count(parameter)=0]"
		public unsafe bool IsLuhnCheckRequired {
			[Register ("isLuhnCheckRequired", "()Z", "")]
			get {
				// Same lookup-then-call pattern as IsExpiryDateOptional, for the Luhn check flag.
				if (id_isLuhnCheckRequired == IntPtr.Zero)
					id_isLuhnCheckRequired = JNIEnv.GetMethodID (class_ref, "isLuhnCheckRequired", "()Z");

				return JNIEnv.CallBooleanMethod  (Handle, id_isLuhnCheckRequired);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='isMobilePhoneRequired' and count(parameter)=0]"
		public unsafe bool IsMobilePhoneRequired {
			[Register ("isMobilePhoneRequired", "()Z", "")]
			get {
				// Same lookup-then-call pattern, for the mobile phone flag.
				if (id_isMobilePhoneRequired == IntPtr.Zero)
					id_isMobilePhoneRequired = JNIEnv.GetMethodID (class_ref, "isMobilePhoneRequired", "()Z");

				return JNIEnv.CallBooleanMethod  (Handle, id_isMobilePhoneRequired);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='getPattern' and count(parameter)=0]"
		public unsafe string? Pattern {
			[Register ("getPattern", "()Ljava/lang/String;", "")]
			get {
				// Same string round trip as Detection, for the pattern value.
				if (id_getPattern == IntPtr.Zero)
					id_getPattern = JNIEnv.GetMethodID (class_ref, "getPattern", "()Ljava/lang/String;");
				try {
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getPattern), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='getValidation' and count(parameter)=0]"
		public unsafe string? Validation {
			[Register ("getValidation", "()Ljava/lang/String;", "")]
			get {
				// Same string round trip as Detection, for the validation value.
				if (id_getValidation == IntPtr.Zero)
					id_getValidation = JNIEnv.GetMethodID (class_ref, "getValidation", "()Ljava/lang/String;");
				try {
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getValidation), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='describeContents' and count(parameter)=0]"
		[Register ("describeContents", "()I", "")]
		public unsafe int DescribeContents ()
		{
			// Part of IParcelable; the value comes from the Java describeContents, and nothing is
			// computed on the managed side.
			if (id_describeContents == IntPtr.Zero)
				id_describeContents = JNIEnv.GetMethodID (class_ref, "describeContents", "()I");
			try {
				return JNIEnv.CallIntMethod (Handle, id_describeContents);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setCvvLength' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setCvvLength", "(I)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetCvvLength (int p0)
		{
			// The signature "(I)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;" reads as one int
			// argument and a CardBrandInfo result.
			if (id_setCvvLength_I == IntPtr.Zero)
				id_setCvvLength_I = JNIEnv.GetMethodID (class_ref, "setCvvLength", "(I)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			try {
				// A one-slot argument array on the stack is enough for the single int and lives
				// only until the method returns.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				// The object the Java setter returns is wrapped and returned, so the result is
				// null only if the Java side returns null.
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setCvvLength_I, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setCvvMode' and count(parameter)=1 and parameter[1][@type='com.oppwa.mobile.connect.payment.CVVMode']]"
		[Register ("setCvvMode", "(Lcom/oppwa/mobile/connect/payment/CVVMode;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetCvvMode (global::Com.Oppwa.Mobile.Connect.Payment.CVVMode? p0)
		{
			// The parameter is a Java object here, so the signature names the CVVMode class.
			if (id_setCvvMode_Lcom_oppwa_mobile_connect_payment_CVVMode_ == IntPtr.Zero)
				id_setCvvMode_Lcom_oppwa_mobile_connect_payment_CVVMode_ = JNIEnv.GetMethodID (class_ref, "setCvvMode", "(Lcom/oppwa/mobile/connect/payment/CVVMode;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			try {
				JValue* __args = stackalloc JValue [1];
				// JValue takes the Java handle of the p0 wrapper.
				__args [0] = new JValue (p0);
				global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo __ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setCvvMode_Lcom_oppwa_mobile_connect_payment_CVVMode_, __args), JniHandleOwnership.TransferLocalRef);
				// Keeps p0 reachable until after the call, so its wrapper cannot be collected and
				// its Java reference released while Java is still using it.
				GC.KeepAlive (p0);
				return __ret;
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setDetection' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setDetection", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetDetection (string? p0)
		{
			if (id_setDetection_Ljava_lang_String_ == IntPtr.Zero)
				id_setDetection_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setDetection", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			// Creates a local Java string holding a copy of p0. It is made outside the try, so the
			// finally below only runs once the string exists.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setDetection_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deleted in finally so the local reference is freed even when the Java call
				// throws; repeated calls therefore do not pile up local references.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setExpiryDateOptional' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setExpiryDateOptional", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetExpiryDateOptional (bool p0)
		{
			// "(Z)" marks a single boolean argument, which JValue carries as a Java boolean.
			if (id_setExpiryDateOptional_Z == IntPtr.Zero)
				id_setExpiryDateOptional_Z = JNIEnv.GetMethodID (class_ref, "setExpiryDateOptional", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setExpiryDateOptional_Z, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setLuhnCheckRequired' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setLuhnCheckRequired", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetLuhnCheckRequired (bool p0)
		{
			// Same boolean setter pattern as SetExpiryDateOptional, for the Luhn check flag.
			if (id_setLuhnCheckRequired_Z == IntPtr.Zero)
				id_setLuhnCheckRequired_Z = JNIEnv.GetMethodID (class_ref, "setLuhnCheckRequired", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setLuhnCheckRequired_Z, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setMobilePhoneRequired' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setMobilePhoneRequired", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetMobilePhoneRequired (bool p0)
		{
			// Same boolean setter pattern, for the mobile phone flag.
			if (id_setMobilePhoneRequired_Z == IntPtr.Zero)
				id_setMobilePhoneRequired_Z = JNIEnv.GetMethodID (class_ref, "setMobilePhoneRequired", "(Z)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setMobilePhoneRequired_Z, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setPattern' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setPattern", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetPattern (string? p0)
		{
			if (id_setPattern_Ljava_lang_String_ == IntPtr.Zero)
				id_setPattern_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setPattern", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			// Same temporary Java string as in SetDetection, here for the pattern.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setPattern_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				// Frees the temporary string whether or not the call succeeded.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='setValidation' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setValidation", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;", "")]
		public unsafe global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo? SetValidation (string? p0)
		{
			if (id_setValidation_Ljava_lang_String_ == IntPtr.Zero)
				id_setValidation_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setValidation", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/payment/CardBrandInfo;");
			// Same temporary Java string as in SetDetection, here for the validation value.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Payment.CardBrandInfo> (JNIEnv.CallObjectMethod (Handle, id_setValidation_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				// Frees the temporary string whether or not the call succeeded.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.payment']/class[@name='CardBrandInfo']/method[@name='writeToParcel' and count(parameter)=2 and parameter[1][@type='android.os.Parcel'] and parameter[2][@type='int']]"
		[Register ("writeToParcel", "(Landroid/os/Parcel;I)V", "")]
		public unsafe void WriteToParcel (global::Android.OS.Parcel? p0, [global::Android.Runtime.GeneratedEnum] global::Android.OS.ParcelableWriteFlags p1)
		{
			// "(Landroid/os/Parcel;I)V" means a Parcel and an int argument with no return value.
			if (id_writeToParcel_Landroid_os_Parcel_I == IntPtr.Zero)
				id_writeToParcel_Landroid_os_Parcel_I = JNIEnv.GetMethodID (class_ref, "writeToParcel", "(Landroid/os/Parcel;I)V");
			try {
				// Two stack slots hold the parcel handle and the flags.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				// The managed enum is cast to int because the Java signature takes the flags as a
				// plain int.
				__args [1] = new JValue ((int) p1);


				// All writing into the parcel happens on the Java side; nothing is written from
				// managed code.
				JNIEnv.CallVoidMethod  (Handle, id_writeToParcel_Landroid_os_Parcel_I, __args);
				// Keeps the Parcel wrapper alive until the Java call has finished with its handle.
				GC.KeepAlive (p0);
			} finally {
			}
		}

	}
}
