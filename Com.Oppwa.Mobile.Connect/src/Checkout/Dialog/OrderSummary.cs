/*
 * Wraps a Java class whose constructor takes a LinkedHashMap, a Double and two strings, and which
 * has getters and setters for order items, order total, payment brand, payment details and
 * shipping info, plus the Parcelable methods, so that C# code can build and use it through JNI.
 * Calls from C# to Java resolve the Java class through class_ref, cache each method or field ID in
 * a static field on first use, and pass arguments as JValue arrays. Calls from Java to C# run the
 * other way: each Register attribute names a Get...Handler method that gives Java a cached
 * delegate to an n_ method, which finds the managed wrapper and calls the C# virtual member, so
 * managed overrides take effect. References are handed over with explicit ownership flags, and
 * temporary local references are deleted in finally blocks.
 */
using System;
using Android.Runtime;

namespace Com.Oppwa.Mobile.Connect.Checkout.Dialog
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']"
	[global::Android.Runtime.Register("com/oppwa/mobile/connect/checkout/dialog/OrderSummary", DoNotGenerateAcw=true)]
	public class OrderSummary : global::Java.Lang.Object, global::Android.OS.IParcelable
	{

		/// <summary>
		/// Static field ID of the Java CREATOR field. It stays zero until the Creator getter first
		/// looks it up, and later reads reuse it because a JNI field ID stays valid while the class
		/// is loaded.
		/// </summary>
		static IntPtr CREATOR_jfieldId;
		// Metadata.xml XPath field reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/field[@name='CREATOR']"
		[Register ("CREATOR")]
		public static global::Android.OS.IParcelableCreator Creator {
			get {
				// The descriptor must match the Java field's type, Parcelable.Creator, or the
				// lookup fails. If two threads both see zero, both look the ID up and store the
				// same value.
				if (CREATOR_jfieldId == IntPtr.Zero)
					CREATOR_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CREATOR", "Landroid/os/Parcelable$Creator;");
				// Reads the static field on every access. TransferLocalRef gives the returned
				// local reference to the wrapper to own and release, so repeated reads do not pile
				// up local references.
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelableCreator> (JNIEnv.GetStaticObjectField (class_ref, CREATOR_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Global reference to the Java class. It is zero until class_ref is first read, and
		/// JNIEnv.FindClass fills it through the ref parameter.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass does the lookup only while java_class_handle is zero. Every method and
				// field lookup in this class goes through this property, directly or through
				// ThresholdClass.
				return JNIEnv.FindClass ("com/oppwa/mobile/connect/checkout/dialog/OrderSummary", ref java_class_handle);
			}
		}

		/// <summary>
		/// Tells the wrapper base which Java class this C# type binds. The members below pass it to
		/// CallNonvirtual... calls when the object is a managed subclass, so that the Java
		/// OrderSummary implementation runs rather than an override.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Every getter, setter and Parcelable method compares GetType() with this value. Equal
		/// means the object is exactly OrderSummary, so normal virtual dispatch is used. Unequal
		/// means a managed subclass, for example class MySummary : OrderSummary, and the
		/// non-virtual path is taken.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (OrderSummary); }
		}

		/// <summary>
		/// Used when GetObject&lt;OrderSummary&gt;, as in the setters or the n_ methods, meets a
		/// Java object that has no managed wrapper yet. The transfer argument says whether this
		/// wrapper takes ownership of javaReference.
		/// </summary>
		protected OrderSummary (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached constructor method ID. It is used only when the object being built is exactly
		/// OrderSummary.
		/// </summary>
		static IntPtr id_ctor_Ljava_util_LinkedHashMap_Ljava_lang_Double_Ljava_lang_String_Ljava_lang_String_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/constructor[@name='OrderSummary' and count(parameter)=4 and parameter[1][@type='java.util.LinkedHashMap'] and parameter[2][@type='java.lang.Double'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/util/LinkedHashMap;Ljava/lang/Double;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public unsafe OrderSummary (global::Java.Util.LinkedHashMap p0, global::Java.Lang.Double p1, string p2, string p3) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call passes IntPtr.Zero, so Handle is normally zero here. A non-zero Handle
			// means a Java peer already exists, and creating another would leave two Java objects
			// for one C# object.
			if (Handle != IntPtr.Zero)
				return;

			// The Java constructor needs Java strings, so p2 and p3 are copied into new local
			// references here. The finally block deletes both of them whether construction
			// succeeds or throws.
			IntPtr native_p2 = JNIEnv.NewString (p2);
			IntPtr native_p3 = JNIEnv.NewString (p3);
			try {
				// The four slots follow the JNI signature: 0 is the map, 1 is the Double, and 2
				// and 3 are the string references. The stackalloc array is valid only inside this
				// method.
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (native_p2);
				__args [3] = new JValue (native_p3);
				// A managed subclass needs a Java object of its own Java class rather than plain
				// OrderSummary, so that Java calls to overridden methods come back to C#.
				// StartCreateInstance is given GetType() to find that class.
				if (GetType () != typeof (OrderSummary)) {
					SetHandle (
							global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(Ljava/util/LinkedHashMap;Ljava/lang/Double;Ljava/lang/String;Ljava/lang/String;)V", __args),
							JniHandleOwnership.TransferLocalRef);
					// Creating the object and running its Java constructor are separate steps.
					// SetHandle stores the handle in between, so callbacks made from inside the
					// Java constructor can already find this C# object.
					global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(Ljava/util/LinkedHashMap;Ljava/lang/Double;Ljava/lang/String;Ljava/lang/String;)V", __args);
					return;
				}

				// Reached only when GetType() is exactly OrderSummary. The constructor ID is
				// looked up against class_ref once and kept for later calls.
				if (id_ctor_Ljava_util_LinkedHashMap_Ljava_lang_Double_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
					id_ctor_Ljava_util_LinkedHashMap_Ljava_lang_Double_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/util/LinkedHashMap;Ljava/lang/Double;Ljava/lang/String;Ljava/lang/String;)V");
				// Same two-step creation as in the subclass branch, this time using the cached
				// constructor ID on class_ref.
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_util_LinkedHashMap_Ljava_lang_Double_Ljava_lang_String_Ljava_lang_String_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_util_LinkedHashMap_Ljava_lang_Double_Ljava_lang_String_Ljava_lang_String_, __args);
			} finally {
				// Runs on every path, including the early return in the subclass branch. Deleting
				// a local reference does not free a string that the Java object stored, because
				// Java holds its own reference.
				JNIEnv.DeleteLocalRef (native_p2);
				JNIEnv.DeleteLocalRef (native_p3);
				// p0 and p1 reach Java only through their handles inside __args. Without
				// KeepAlive, the GC could finalize these wrappers and release the handles while
				// the constructor is still running.
				GC.KeepAlive (p0);
				GC.KeepAlive (p1);
			}
		}

		static Delegate cb_getOrderItems;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute of OrderItems, so the runtime looks it up by name when
		/// it registers native methods. The static field keeps the one delegate reachable, so
		/// native code never calls a collected delegate.
		/// </summary>
		static Delegate GetGetOrderItemsHandler ()
		{
			if (cb_getOrderItems == null)
				cb_getOrderItems = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetOrderItems);
			return cb_getOrderItems;
		}

		/// <summary>
		/// Entry point for Java calling getOrderItems on the Java object of a managed subclass. The
		/// call goes to the C# OrderItems property, so Java sees the value from any C# override.
		/// </summary>
		static IntPtr n_GetOrderItems (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because native__this belongs to the JNI call frame, and the
			// wrapper must not delete it.
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Java expects a reference it can own, so the map's handle goes back as a new local
			// reference rather than as the wrapper's own reference.
			return JNIEnv.ToLocalJniHandle (__this.OrderItems);
		}
#pragma warning restore 0169

		static IntPtr id_getOrderItems;
		public virtual unsafe global::Java.Util.LinkedHashMap OrderItems {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='getOrderItems' and count(parameter)=0]"
			[Register ("getOrderItems", "()Ljava/util/LinkedHashMap;", "GetGetOrderItemsHandler")]
			get {
				// Looked up against class_ref, so this is the ID of OrderSummary.getOrderItems
				// itself.
				if (id_getOrderItems == IntPtr.Zero)
					id_getOrderItems = JNIEnv.GetMethodID (class_ref, "getOrderItems", "()Ljava/util/LinkedHashMap;");

				// For a plain OrderSummary, CallObjectMethod dispatches normally. Suppose a
				// subclass override calls base.OrderItems: a virtual Java call would reach the
				// Java override, then n_GetOrderItems, then the C# override again, without end.
				// Calling non-virtually on ThresholdClass runs the Java OrderSummary code instead.
				// That branch looks the method ID up again on each call.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.Util.LinkedHashMap> (JNIEnv.CallObjectMethod  (Handle, id_getOrderItems), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.Util.LinkedHashMap> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getOrderItems", "()Ljava/util/LinkedHashMap;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getOrderTotal;
#pragma warning disable 0169
		static Delegate GetGetOrderTotalHandler ()
		{
			if (cb_getOrderTotal == null)
				cb_getOrderTotal = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetOrderTotal);
			return cb_getOrderTotal;
		}

		static IntPtr n_GetOrderTotal (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OrderTotal);
		}
#pragma warning restore 0169

		static IntPtr id_getOrderTotal;
		public virtual unsafe global::Java.Lang.Double OrderTotal {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='getOrderTotal' and count(parameter)=0]"
			[Register ("getOrderTotal", "()Ljava/lang/Double;", "GetGetOrderTotalHandler")]
			get {
				if (id_getOrderTotal == IntPtr.Zero)
					id_getOrderTotal = JNIEnv.GetMethodID (class_ref, "getOrderTotal", "()Ljava/lang/Double;");

				// Uses the same dispatch rule as OrderItems. A null Java result comes back as a
				// null C# reference, so callers must check it before reading the value.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Double> (JNIEnv.CallObjectMethod  (Handle, id_getOrderTotal), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Double> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getOrderTotal", "()Ljava/lang/Double;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getPaymentBrand;
#pragma warning disable 0169
		static Delegate GetGetPaymentBrandHandler ()
		{
			if (cb_getPaymentBrand == null)
				cb_getPaymentBrand = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPaymentBrand);
			return cb_getPaymentBrand;
		}

		static IntPtr n_GetPaymentBrand (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Strings cross JNI as new Java strings. NewString makes a local reference, which Java
			// receives as the return value.
			return JNIEnv.NewString (__this.PaymentBrand);
		}
#pragma warning restore 0169

		static IntPtr id_getPaymentBrand;
		public virtual unsafe string PaymentBrand {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='getPaymentBrand' and count(parameter)=0]"
			[Register ("getPaymentBrand", "()Ljava/lang/String;", "GetGetPaymentBrandHandler")]
			get {
				if (id_getPaymentBrand == IntPtr.Zero)
					id_getPaymentBrand = JNIEnv.GetMethodID (class_ref, "getPaymentBrand", "()Ljava/lang/String;");

				// GetString copies the Java string into a C# string. With TransferLocalRef it also
				// deletes the local reference that the call returned.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getPaymentBrand), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPaymentBrand", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getPaymentDetails;
#pragma warning disable 0169
		static Delegate GetGetPaymentDetailsHandler ()
		{
			if (cb_getPaymentDetails == null)
				cb_getPaymentDetails = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPaymentDetails);
			return cb_getPaymentDetails;
		}

		static IntPtr n_GetPaymentDetails (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.PaymentDetails);
		}
#pragma warning restore 0169

		static IntPtr id_getPaymentDetails;
		public virtual unsafe string PaymentDetails {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='getPaymentDetails' and count(parameter)=0]"
			[Register ("getPaymentDetails", "()Ljava/lang/String;", "GetGetPaymentDetailsHandler")]
			get {
				if (id_getPaymentDetails == IntPtr.Zero)
					id_getPaymentDetails = JNIEnv.GetMethodID (class_ref, "getPaymentDetails", "()Ljava/lang/String;");

				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getPaymentDetails), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPaymentDetails", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getShippingInfo;
#pragma warning disable 0169
		static Delegate GetGetShippingInfoHandler ()
		{
			if (cb_getShippingInfo == null)
				cb_getShippingInfo = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetShippingInfo);
			return cb_getShippingInfo;
		}

		static IntPtr n_GetShippingInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ShippingInfo);
		}
#pragma warning restore 0169

		static IntPtr id_getShippingInfo;
		public virtual unsafe string ShippingInfo {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='getShippingInfo' and count(parameter)=0]"
			[Register ("getShippingInfo", "()Ljava/lang/String;", "GetGetShippingInfoHandler")]
			get {
				if (id_getShippingInfo == IntPtr.Zero)
					id_getShippingInfo = JNIEnv.GetMethodID (class_ref, "getShippingInfo", "()Ljava/lang/String;");

				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getShippingInfo), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getShippingInfo", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_describeContents;
#pragma warning disable 0169
		static Delegate GetDescribeContentsHandler ()
		{
			if (cb_describeContents == null)
				cb_describeContents = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_DescribeContents);
			return cb_describeContents;
		}

		static int n_DescribeContents (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The int comes from the C# method, possibly an override, and goes back to Java
			// unchanged.
			return __this.DescribeContents ();
		}
#pragma warning restore 0169

		static IntPtr id_describeContents;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='describeContents' and count(parameter)=0]"
		[Register ("describeContents", "()I", "GetDescribeContentsHandler")]
		public virtual unsafe int DescribeContents ()
		{
			if (id_describeContents == IntPtr.Zero)
				id_describeContents = JNIEnv.GetMethodID (class_ref, "describeContents", "()I");

			// Returns whatever int the Java describeContents produces. The wrapper adds no check
			// on the value.
			if (GetType () == ThresholdType)
				return JNIEnv.CallIntMethod  (Handle, id_describeContents);
			else
				return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "describeContents", "()I"));
		}

		static Delegate cb_setOrderItems_Ljava_util_LinkedHashMap_;
#pragma warning disable 0169
		/// <summary>
		/// Three IntPtr parameters (environment, this and the map argument) and an IntPtr result
		/// for the returned OrderSummary.
		/// </summary>
		static Delegate GetSetOrderItems_Ljava_util_LinkedHashMap_Handler ()
		{
			if (cb_setOrderItems_Ljava_util_LinkedHashMap_ == null)
				cb_setOrderItems_Ljava_util_LinkedHashMap_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetOrderItems_Ljava_util_LinkedHashMap_);
			return cb_setOrderItems_Ljava_util_LinkedHashMap_;
		}

		static IntPtr n_SetOrderItems_Ljava_util_LinkedHashMap_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Util.LinkedHashMap p0 = global::Java.Lang.Object.GetObject<global::Java.Util.LinkedHashMap> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The map argument is wrapped with DoNotTransfer because Java still owns native_p0.
			// The OrderSummary returned by the C# SetOrderItems goes back to Java as a new local
			// reference.
			return JNIEnv.ToLocalJniHandle (__this.SetOrderItems (p0));
		}
#pragma warning restore 0169

		static IntPtr id_setOrderItems_Ljava_util_LinkedHashMap_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='setOrderItems' and count(parameter)=1 and parameter[1][@type='java.util.LinkedHashMap']]"
		[Register ("setOrderItems", "(Ljava/util/LinkedHashMap;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;", "GetSetOrderItems_Ljava_util_LinkedHashMap_Handler")]
		public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary SetOrderItems (global::Java.Util.LinkedHashMap p0)
		{
			if (id_setOrderItems_Ljava_util_LinkedHashMap_ == IntPtr.Zero)
				id_setOrderItems_Ljava_util_LinkedHashMap_ = JNIEnv.GetMethodID (class_ref, "setOrderItems", "(Ljava/util/LinkedHashMap;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;");
			JValue* __args = stackalloc JValue [1];
			// JValue holds the map's existing JNI handle. No new reference is made, so nothing is
			// deleted afterwards, and GC.KeepAlive below keeps that handle valid until the call
			// returns.
			__args [0] = new JValue (p0);
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __ret;
			// The Java method's return type is OrderSummary, which GetObject maps to a C# wrapper.
			// Whether that is this same object depends on the Java code; GetObject reuses a
			// wrapper already registered for that Java object.
			if (GetType () == ThresholdType)
				__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallObjectMethod (Handle, id_setOrderItems_Ljava_util_LinkedHashMap_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOrderItems", "(Ljava/util/LinkedHashMap;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;"), __args), JniHandleOwnership.TransferLocalRef);
			GC.KeepAlive (p0);
			return __ret;
		}

		static Delegate cb_setOrderTotal_Ljava_lang_Double_;
#pragma warning disable 0169
		static Delegate GetSetOrderTotal_Ljava_lang_Double_Handler ()
		{
			if (cb_setOrderTotal_Ljava_lang_Double_ == null)
				cb_setOrderTotal_Ljava_lang_Double_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetOrderTotal_Ljava_lang_Double_);
			return cb_setOrderTotal_Ljava_lang_Double_;
		}

		static IntPtr n_SetOrderTotal_Ljava_lang_Double_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Double p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Double> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SetOrderTotal (p0));
		}
#pragma warning restore 0169

		static IntPtr id_setOrderTotal_Ljava_lang_Double_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='setOrderTotal' and count(parameter)=1 and parameter[1][@type='java.lang.Double']]"
		[Register ("setOrderTotal", "(Ljava/lang/Double;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;", "GetSetOrderTotal_Ljava_lang_Double_Handler")]
		public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary SetOrderTotal (global::Java.Lang.Double p0)
		{
			if (id_setOrderTotal_Ljava_lang_Double_ == IntPtr.Zero)
				id_setOrderTotal_Ljava_lang_Double_ = JNIEnv.GetMethodID (class_ref, "setOrderTotal", "(Ljava/lang/Double;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __ret;
			if (GetType () == ThresholdType)
				__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallObjectMethod (Handle, id_setOrderTotal_Ljava_lang_Double_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOrderTotal", "(Ljava/lang/Double;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;"), __args), JniHandleOwnership.TransferLocalRef);
			// Plays the same role as in SetOrderItems: the Double wrapper must outlive the JNI
			// call, because only its handle sits in __args.
			GC.KeepAlive (p0);
			return __ret;
		}

		static Delegate cb_setPaymentBrand_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetPaymentBrand_Ljava_lang_String_Handler ()
		{
			if (cb_setPaymentBrand_Ljava_lang_String_ == null)
				cb_setPaymentBrand_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetPaymentBrand_Ljava_lang_String_);
			return cb_setPaymentBrand_Ljava_lang_String_;
		}

		static IntPtr n_SetPaymentBrand_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The argument reference belongs to Java's call frame, so it is copied into a C#
			// string and left for JNI to free.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SetPaymentBrand (p0));
		}
#pragma warning restore 0169

		static IntPtr id_setPaymentBrand_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='setPaymentBrand' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setPaymentBrand", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;", "GetSetPaymentBrand_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary SetPaymentBrand (string p0)
		{
			if (id_setPaymentBrand_Ljava_lang_String_ == IntPtr.Zero)
				id_setPaymentBrand_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setPaymentBrand", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;");
			// Unlike the map and Double arguments, a C# string has no Java handle, so one is
			// created here and deleted in the finally block.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallObjectMethod (Handle, id_setPaymentBrand_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setPaymentBrand", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;"), __args), JniHandleOwnership.TransferLocalRef);
				// The finally block still runs after this return value is computed, so the string
				// reference is freed only after Java has finished the call.
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_setPaymentDetails_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetPaymentDetails_Ljava_lang_String_Handler ()
		{
			if (cb_setPaymentDetails_Ljava_lang_String_ == null)
				cb_setPaymentDetails_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetPaymentDetails_Ljava_lang_String_);
			return cb_setPaymentDetails_Ljava_lang_String_;
		}

		static IntPtr n_SetPaymentDetails_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SetPaymentDetails (p0));
		}
#pragma warning restore 0169

		static IntPtr id_setPaymentDetails_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='setPaymentDetails' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setPaymentDetails", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;", "GetSetPaymentDetails_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary SetPaymentDetails (string p0)
		{
			if (id_setPaymentDetails_Ljava_lang_String_ == IntPtr.Zero)
				id_setPaymentDetails_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setPaymentDetails", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallObjectMethod (Handle, id_setPaymentDetails_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setPaymentDetails", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_setShippingInfo_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetShippingInfo_Ljava_lang_String_Handler ()
		{
			if (cb_setShippingInfo_Ljava_lang_String_ == null)
				cb_setShippingInfo_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetShippingInfo_Ljava_lang_String_);
			return cb_setShippingInfo_Ljava_lang_String_;
		}

		static IntPtr n_SetShippingInfo_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SetShippingInfo (p0));
		}
#pragma warning restore 0169

		static IntPtr id_setShippingInfo_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='setShippingInfo' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setShippingInfo", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;", "GetSetShippingInfo_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary SetShippingInfo (string p0)
		{
			if (id_setShippingInfo_Ljava_lang_String_ == IntPtr.Zero)
				id_setShippingInfo_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setShippingInfo", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallObjectMethod (Handle, id_setShippingInfo_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setShippingInfo", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/dialog/OrderSummary;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_writeToParcel_Landroid_os_Parcel_I;
#pragma warning disable 0169
		/// <summary>
		/// Action is used because writeToParcel returns void. The int parameter carries the write
		/// flags.
		/// </summary>
		static Delegate GetWriteToParcel_Landroid_os_Parcel_IHandler ()
		{
			if (cb_writeToParcel_Landroid_os_Parcel_I == null)
				cb_writeToParcel_Landroid_os_Parcel_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_WriteToParcel_Landroid_os_Parcel_I);
			return cb_writeToParcel_Landroid_os_Parcel_I;
		}

		static void n_WriteToParcel_Landroid_os_Parcel_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int native_p1)
		{
			global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.OrderSummary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Parcel p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Parcel> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The flags arrive as a raw int, and casting to ParcelableWriteFlags keeps every bit,
			// including values the enum does not name.
			global::Android.OS.ParcelableWriteFlags p1 = (global::Android.OS.ParcelableWriteFlags) native_p1;
			// Java's writeToParcel on a subclass's Java object lands here, so a C# override of
			// WriteToParcel decides what is written to the parcel.
			__this.WriteToParcel (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_writeToParcel_Landroid_os_Parcel_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='OrderSummary']/method[@name='writeToParcel' and count(parameter)=2 and parameter[1][@type='android.os.Parcel'] and parameter[2][@type='int']]"
		[Register ("writeToParcel", "(Landroid/os/Parcel;I)V", "GetWriteToParcel_Landroid_os_Parcel_IHandler")]
		public virtual unsafe void WriteToParcel (global::Android.OS.Parcel p0, [global::Android.Runtime.GeneratedEnum] global::Android.OS.ParcelableWriteFlags p1)
		{
			if (id_writeToParcel_Landroid_os_Parcel_I == IntPtr.Zero)
				id_writeToParcel_Landroid_os_Parcel_I = JNIEnv.GetMethodID (class_ref, "writeToParcel", "(Landroid/os/Parcel;I)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue ((int) p1);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_writeToParcel_Landroid_os_Parcel_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "writeToParcel", "(Landroid/os/Parcel;I)V"), __args);
			// Only p0 needs KeepAlive. p1 is copied by value into __args, while the Parcel is
			// reached only through its handle.
			GC.KeepAlive (p0);
		}

	}
}
