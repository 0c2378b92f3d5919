/*
 * Exposes a Java payment button fragment to managed code: reading and setting its payment brand
 * and method, reading its image button, forwarding a new intent and submitting a transaction by
 * three overloads. Each registered member pairs a managed wrapper, which calls Java through a
 * lazily cached JNI method ID, with a static n_ callback that Java invokes to reach managed
 * overrides; the Get...Handler named in the Register attribute creates and caches that callback's
 * delegate. Each call compares GetType() with ThresholdType, dispatching virtually for this exact
 * class and nonvirtually against ThresholdClass for subclasses. All method-ID lookups share
 * class_ref.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Com.Oppwa.Mobile.Connect.Checkout.Meta;
using Com.Oppwa.Mobile.Connect.Service;
using Java.Lang;

namespace Com.Oppwa.Mobile.Connect.Checkout.Dialog
{
    // Metadata.xml XPath class reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']"
    [global::Android.Runtime.Register("com/oppwa/mobile/connect/checkout/dialog/PaymentButtonFragment", DoNotGenerateAcw = true)]
    public class PaymentButtonFragment : global::Android.App.Fragment
    {

        /// <summary>
        /// Register maps this constant to the Java static field of the same name. Being a C# const,
        /// the value "CARD" is copied into calling assemblies at build time, so changing it here
        /// only takes effect in callers once they are rebuilt.
        /// </summary>
        [global::Android.Runtime.Register("OPP_PAYMENT_BRAND_CARD")]
        public const string OppPaymentBrandCard = (string)"CARD";


        /// <summary>
        /// Holds the Java class reference once found; it stays IntPtr.Zero until the first
        /// class_ref read, after which FindClass reuses it through the ref argument.
        /// </summary>
        internal static IntPtr java_class_handle;
        /// <summary>
        /// Resolves the Java class by its JNI path; the constructor and every GetMethodID call in
        /// this class look up IDs on this class, so a wrong path breaks every member.
        /// </summary>
        internal static IntPtr class_ref
        {
            get
            {
                return JNIEnv.FindClass("com/oppwa/mobile/connect/checkout/dialog/PaymentButtonFragment", ref java_class_handle);
            }
        }

        /// <summary>
        /// Used only in the nonvirtual branches, which name this Java class explicitly so that its
        /// own implementation runs rather than a subclass's override.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        /// <summary>
        /// Compared with GetType() in every member: an exact match means no managed subclass can
        /// override the Java method, so an ordinary virtual JNI call is enough.
        /// </summary>
        protected override global::System.Type ThresholdType
        {
            get { return typeof(PaymentButtonFragment); }
        }

        /// <summary>
        /// Wraps a Java object that already exists instead of creating one; transfer tells the
        /// wrapper whether it takes over the given JNI reference or leaves it with the caller.
        /// </summary>
        protected PaymentButtonFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Cached ID of the Java no-argument constructor; it stays zero until the first
        /// construction of this exact type and is never used for subclasses.
        /// </summary>
        static IntPtr id_ctor;

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/constructor[@name='PaymentButtonFragment' and count(parameter)=0]"
        [Register(".ctor", "()V", "")]
        public unsafe PaymentButtonFragment() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A nonzero Handle means a Java object is already attached to this wrapper, so
            // creating another would give one wrapper two Java peers; return at once.
            if (Handle != IntPtr.Zero)
                return;

            // For a managed subclass, for example a class deriving from PaymentButtonFragment, the
            // Java object is created from the subclass's registered Java class, so that Java calls
            // to overridden members are routed back into the subclass.
            if (GetType() != typeof(PaymentButtonFragment))
            {
                // Creation is split into StartCreateInstance and FinishCreateInstance so that the
                // handle is attached before the Java constructor runs; the wrapper takes ownership
                // of the local reference.
                SetHandle(
                    JNIEnv.StartCreateInstance(GetType(), "()V"),
                    JniHandleOwnership.TransferLocalRef);
                // Runs the Java no-argument constructor on the object now attached to Handle, then
                // returns so the base-class path below is skipped.
                JNIEnv.FinishCreateInstance(Handle, "()V");
                return;
            }

            // Exact type: the constructor ID is looked up once and reused, and the plain Java
            // class is instantiated through it.
            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "()V");
            SetHandle(
                JNIEnv.StartCreateInstance(class_ref, id_ctor),
                JniHandleOwnership.TransferLocalRef);
            // Runs the constructor that id_ctor names on the new object; the handle was set first,
            // matching the subclass branch.
            JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor);
        }

        /// <summary>
        /// One delegate per callback, kept in a static field so that the same delegate object is
        /// handed out on every request.
        /// </summary>
        static Delegate cb_getPaymentBrand;
#pragma warning disable 0169
        /// <summary>
        /// Reached by name from the Register attribute on the PaymentBrand getter, not by direct
        /// calls; it creates the callback delegate on first request.
        /// </summary>
        static Delegate GetGetPaymentBrandHandler()
        {
            if (cb_getPaymentBrand == null)
                cb_getPaymentBrand = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetPaymentBrand);
            return cb_getPaymentBrand;
        }

        /// <summary>
        /// Entry point for Java calls to getPaymentBrand: it finds the managed wrapper for
        /// native__this without taking ownership of that reference, then reads PaymentBrand, so a
        /// managed override decides the value.
        /// </summary>
        static IntPtr n_GetPaymentBrand(IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The managed string is copied into a new Java string, and its local reference is
            // returned to the Java caller.
            return JNIEnv.NewString(__this.PaymentBrand);
        }
#pragma warning restore 0169

        static Delegate cb_setPaymentBrand_Ljava_lang_String_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the setter callback, named in the Register attribute on the
        /// PaymentBrand setter, creating it on first use.
        /// </summary>
        static Delegate GetSetPaymentBrand_Ljava_lang_String_Handler()
        {
            if (cb_setPaymentBrand_Ljava_lang_String_ == null)
                cb_setPaymentBrand_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetPaymentBrand_Ljava_lang_String_);
            return cb_setPaymentBrand_Ljava_lang_String_;
        }

        /// <summary>
        /// Entry point for Java calls to setPaymentBrand: the Java string is copied into a managed
        /// string without releasing the caller's reference, and assigning it to PaymentBrand runs
        /// any managed override of the setter.
        /// </summary>
        static void n_SetPaymentBrand_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.PaymentBrand = p0;
        }
#pragma warning restore 0169

        /// <summary>
        /// Getter and setter IDs are cached separately and stay zero until each accessor first
        /// runs.
        /// </summary>
        static IntPtr id_getPaymentBrand;
        static IntPtr id_setPaymentBrand_Ljava_lang_String_;
        /// <summary>
        /// Virtual so that subclasses can override it; Java calls reach such overrides through the
        /// n_ callbacks above.
        /// </summary>
        public virtual unsafe string PaymentBrand
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='getPaymentBrand' and count(parameter)=0]"
            [Register("getPaymentBrand", "()Ljava/lang/String;", "GetGetPaymentBrandHandler")]
            get
            {
                // The ID is looked up on class_ref once and reused by later virtual calls.
                if (id_getPaymentBrand == IntPtr.Zero)
                    id_getPaymentBrand = JNIEnv.GetMethodID(class_ref, "getPaymentBrand", "()Ljava/lang/String;");

                // Example: a subclass whose override calls base.PaymentBrand gets a GetType()
                // unequal to ThresholdType, so the nonvirtual branch runs this class's Java
                // getPaymentBrand; a virtual call would dispatch to the subclass's Java peer, back
                // into the override, and recurse. The nonvirtual branch looks its method ID up
                // again on each call.
                if (GetType() == ThresholdType)
                    return JNIEnv.GetString(JNIEnv.CallObjectMethod(Handle, id_getPaymentBrand), JniHandleOwnership.TransferLocalRef);
                else
                    return JNIEnv.GetString(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getPaymentBrand", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
            }
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='setPaymentBrand' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [Register("setPaymentBrand", "(Ljava/lang/String;)V", "GetSetPaymentBrand_Ljava_lang_String_Handler")]
            set
            {
                if (id_setPaymentBrand_Ljava_lang_String_ == IntPtr.Zero)
                    id_setPaymentBrand_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "setPaymentBrand", "(Ljava/lang/String;)V");

                // NewString creates a Java local reference that this code owns and must release.
                IntPtr native_value = JNIEnv.NewString(value);
                // The try/finally releases the string reference even if the Java call throws.
                try
                {
                    // One argument slot on the stack, holding the string reference in the order
                    // the signature expects.
                    JValue* __args = stackalloc JValue[1];
                    __args[0] = new JValue(native_value);
                    // Same dispatch rule as the getter: virtual for this exact type, nonvirtual
                    // against ThresholdClass for subclasses, to avoid re-entering an override.
                    if (GetType() == ThresholdType)
                        JNIEnv.CallVoidMethod(Handle, id_setPaymentBrand_Ljava_lang_String_, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setPaymentBrand", "(Ljava/lang/String;)V"), __args);
                }
                finally
                {
                    // Deletes the local reference from NewString; without this, each set would
                    // leave one local reference behind until the JNI frame ends.
                    JNIEnv.DeleteLocalRef(native_value);
                }
            }
        }

        static Delegate cb_getPaymentButton;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the getPaymentButton callback, named in the Register attribute
        /// on the PaymentButton getter.
        /// </summary>
        static Delegate GetGetPaymentButtonHandler()
        {
            if (cb_getPaymentButton == null)
                cb_getPaymentButton = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetPaymentButton);
            return cb_getPaymentButton;
        }

        /// <summary>
        /// Entry point for Java calls to getPaymentButton: it reads the managed PaymentButton, so
        /// an override decides the result.
        /// </summary>
        static IntPtr n_GetPaymentButton(IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Converts the managed button to a local JNI handle returned to the Java caller.
            return JNIEnv.ToLocalJniHandle(__this.PaymentButton);
        }
#pragma warning restore 0169

        /// <summary>
        /// Only a getter ID exists: PaymentButton has no registered setter.
        /// </summary>
        static IntPtr id_getPaymentButton;
        /// <summary>
        /// Read-only; it returns whatever button the Java fragment currently reports.
        /// </summary>
        public virtual unsafe global::Android.Widget.ImageButton PaymentButton
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='getPaymentButton' and count(parameter)=0]"
            [Register("getPaymentButton", "()Landroid/widget/ImageButton;", "GetGetPaymentButtonHandler")]
            get
            {
                if (id_getPaymentButton == IntPtr.Zero)
                    id_getPaymentButton = JNIEnv.GetMethodID(class_ref, "getPaymentButton", "()Landroid/widget/ImageButton;");

                // TransferLocalRef hands the returned local reference to GetObject, which then
                // owns it when building or finding the managed ImageButton wrapper.
                if (GetType() == ThresholdType)
                    return Java.Lang.Object.GetObject<global::Android.Widget.ImageButton>(JNIEnv.CallObjectMethod(Handle, id_getPaymentButton), JniHandleOwnership.TransferLocalRef);
                else
                    return Java.Lang.Object.GetObject<global::Android.Widget.ImageButton>(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getPaymentButton", "()Landroid/widget/ImageButton;")), JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_getPaymentMethod;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the getPaymentMethod callback, named on the PaymentMethod
        /// getter.
        /// </summary>
        static Delegate GetGetPaymentMethodHandler()
        {
            if (cb_getPaymentMethod == null)
                cb_getPaymentMethod = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetPaymentMethod);
            return cb_getPaymentMethod;
        }

        /// <summary>
        /// Entry point for Java calls to getPaymentMethod: it reads the managed property and
        /// returns a local handle to the result.
        /// </summary>
        static IntPtr n_GetPaymentMethod(IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle(__this.PaymentMethod);
        }
#pragma warning restore 0169

        static Delegate cb_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the setPaymentMethod callback, named on the PaymentMethod
        /// setter.
        /// </summary>
        static Delegate GetSetPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_Handler()
        {
            if (cb_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_ == null)
                cb_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_);
            return cb_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_;
        }

        /// <summary>
        /// Entry point for Java calls to setPaymentMethod: both references are wrapped without
        /// taking ownership, since they belong to the Java caller.
        /// </summary>
        static void n_SetPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutPaymentMethod p0 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutPaymentMethod>(native_p0, JniHandleOwnership.DoNotTransfer);
            // Assigning through the property runs any managed override of the setter.
            __this.PaymentMethod = p0;
        }
#pragma warning restore 0169

        static IntPtr id_getPaymentMethod;
        static IntPtr id_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_;
        /// <summary>
        /// Virtual getter and setter; their calls go to Java by the same threshold dispatch as
        /// PaymentBrand.
        /// </summary>
        public virtual unsafe global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutPaymentMethod PaymentMethod
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='getPaymentMethod' and count(parameter)=0]"
            [Register("getPaymentMethod", "()Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;", "GetGetPaymentMethodHandler")]
            get
            {
                // Cached once on class_ref; the subclass branch looks its ID up on each call.
                if (id_getPaymentMethod == IntPtr.Zero)
                    id_getPaymentMethod = JNIEnv.GetMethodID(class_ref, "getPaymentMethod", "()Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;");

                // The returned local reference is handed to GetObject, which owns it when making
                // the CheckoutPaymentMethod wrapper.
                if (GetType() == ThresholdType)
                    return Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutPaymentMethod>(JNIEnv.CallObjectMethod(Handle, id_getPaymentMethod), JniHandleOwnership.TransferLocalRef);
                else
                    return Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutPaymentMethod>(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getPaymentMethod", "()Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;")), JniHandleOwnership.TransferLocalRef);
            }
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='setPaymentMethod' and count(parameter)=1 and parameter[1][@type='com.oppwa.mobile.connect.checkout.meta.CheckoutPaymentMethod']]"
            [Register("setPaymentMethod", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;)V", "GetSetPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_Handler")]
            set
            {
                // The setter ID is cached apart from the getter ID and stays zero until the first
                // assignment.
                if (id_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_ == IntPtr.Zero)
                    id_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_ = JNIEnv.GetMethodID(class_ref, "setPaymentMethod", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;)V");

                // Unlike the string setter, no local reference is made here: the JValue carries
                // the handle of the existing Java object in value.
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(value);
                if (GetType() == ThresholdType)
                    JNIEnv.CallVoidMethod(Handle, id_setPaymentMethod_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutPaymentMethod_, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setPaymentMethod", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutPaymentMethod;)V"), __args);
                // Keeps value reachable until the JNI call has returned, so its Java reference
                // cannot be released by collection while Java still reads the argument.
                GC.KeepAlive(value);
            }
        }

        static Delegate cb_continueOnNewIntent_Landroid_content_Intent_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the continueOnNewIntent callback named in the Register
        /// attribute below.
        /// </summary>
        static Delegate GetContinueOnNewIntent_Landroid_content_Intent_Handler()
        {
            if (cb_continueOnNewIntent_Landroid_content_Intent_ == null)
                cb_continueOnNewIntent_Landroid_content_Intent_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_ContinueOnNewIntent_Landroid_content_Intent_);
            return cb_continueOnNewIntent_Landroid_content_Intent_;
        }

        /// <summary>
        /// Entry point for Java calls to continueOnNewIntent: it wraps the Intent without ownership
        /// and passes it to the managed method, so an override runs.
        /// </summary>
        static void n_ContinueOnNewIntent_Landroid_content_Intent_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Android.Content.Intent p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Intent>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.ContinueOnNewIntent(p0);
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached ID for continueOnNewIntent; it stays zero until the first call.
        /// </summary>
        static IntPtr id_continueOnNewIntent_Landroid_content_Intent_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='continueOnNewIntent' and count(parameter)=1 and parameter[1][@type='android.content.Intent']]"
        [Register("continueOnNewIntent", "(Landroid/content/Intent;)V", "GetContinueOnNewIntent_Landroid_content_Intent_Handler")]
        public virtual unsafe void ContinueOnNewIntent(global::Android.Content.Intent p0)
        {
            // The ID is resolved against class_ref on first use and reused for virtual calls
            // afterwards.
            if (id_continueOnNewIntent_Landroid_content_Intent_ == IntPtr.Zero)
                id_continueOnNewIntent_Landroid_content_Intent_ = JNIEnv.GetMethodID(class_ref, "continueOnNewIntent", "(Landroid/content/Intent;)V");

            // One slot holding the Intent's Java handle, with no new reference to release.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // Subclasses call nonvirtually against ThresholdClass, so an override that calls the
            // base method reaches this class's Java code rather than itself.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_continueOnNewIntent_Landroid_content_Intent_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "continueOnNewIntent", "(Landroid/content/Intent;)V"), __args);
            // Keeps the Intent reachable until Java has finished using its handle.
            GC.KeepAlive(p0);
        }

        /// <summary>
        /// Each submitTransaction overload has its own delegate field and handler, because Java
        /// tells them apart only by JNI signature.
        /// </summary>
        static Delegate cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the overload taking only CheckoutSettings.
        /// </summary>
        static Delegate GetSubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Handler()
        {
            if (cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ == null)
                cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_);
            return cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
        }

        /// <summary>
        /// Entry point for Java calls to submitTransaction(CheckoutSettings): it wraps the settings
        /// without ownership and calls the one-argument managed overload.
        /// </summary>
        static void n_SubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p0 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SubmitTransaction(p0);
        }
#pragma warning restore 0169

        static Delegate cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the overload taking CheckoutSettings and then a ComponentName;
        /// its delegate type takes four pointers, two for the arguments.
        /// </summary>
        static Delegate GetSubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_Handler()
        {
            if (cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_ == null)
                cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr, IntPtr>)n_SubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_);
            return cb_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_;
        }

        /// <summary>
        /// Entry point for Java calls to submitTransaction(CheckoutSettings, ComponentName): both
        /// arguments are wrapped in signature order and passed to the matching managed overload.
        /// </summary>
        static void n_SubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p0 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings>(native_p0, JniHandleOwnership.DoNotTransfer);
            global::Android.Content.ComponentName p1 = global::Java.Lang.Object.GetObject<global::Android.Content.ComponentName>(native_p1, JniHandleOwnership.DoNotTransfer);
            __this.SubmitTransaction(p0, p1);
        }
#pragma warning restore 0169

        static Delegate cb_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
#pragma warning disable 0169
        /// <summary>
        /// Supplies the delegate for the overload taking an IProviderBinder first and
        /// CheckoutSettings second.
        /// </summary>
        static Delegate GetSubmitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Handler()
        {
            if (cb_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ == null)
                cb_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr, IntPtr>)n_SubmitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_);
            return cb_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
        }

        /// <summary>
        /// Entry point for Java calls to submitTransaction(IProviderBinder, CheckoutSettings): the
        /// binder is wrapped through its managed interface type, then both arguments go to the
        /// matching overload.
        /// </summary>
        static void n_SubmitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Dialog.PaymentButtonFragment>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Oppwa.Mobile.Connect.Service.IProviderBinder p0 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Service.IProviderBinder>(native_p0, JniHandleOwnership.DoNotTransfer);
            global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p1 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings>(native_p1, JniHandleOwnership.DoNotTransfer);
            __this.SubmitTransaction(p0, p1);
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached ID for the one-argument submitTransaction; each overload keeps its own ID because
        /// the signatures differ.
        /// </summary>
        static IntPtr id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='submitTransaction' and count(parameter)=1 and parameter[1][@type='com.oppwa.mobile.connect.checkout.meta.CheckoutSettings']]"
        [Register("submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V", "GetSubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Handler")]
        public virtual unsafe void SubmitTransaction(global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p0)
        {
            // The ID is resolved against class_ref on first use; a signature string that does not
            // match the Java method leaves the lookup failing on every call.
            if (id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ == IntPtr.Zero)
                id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ = JNIEnv.GetMethodID(class_ref, "submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V");

            // One slot holding the settings' Java handle.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V"), __args);
            // Keeps the settings object reachable until the Java call returns.
            GC.KeepAlive(p0);
        }

        static IntPtr id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='submitTransaction' and count(parameter)=2 and parameter[1][@type='com.oppwa.mobile.connect.checkout.meta.CheckoutSettings'] and parameter[2][@type='android.content.ComponentName']]"
        [Register("submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;Landroid/content/ComponentName;)V", "GetSubmitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_Handler")]
        public virtual unsafe void SubmitTransaction(global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p0, global::Android.Content.ComponentName p1)
        {
            // The lookup uses the two-argument signature, settings then ComponentName, matching
            // the Register attribute above.
            if (id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_ == IntPtr.Zero)
                id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_ = JNIEnv.GetMethodID(class_ref, "submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;Landroid/content/ComponentName;)V");

            // Two slots, filled in the order the JNI signature lists: settings at index 0,
            // ComponentName at index 1.
            JValue* __args = stackalloc JValue[2];
            __args[0] = new JValue(p0);
            __args[1] = new JValue(p1);
            // Virtual call for this exact type, nonvirtual against ThresholdClass for subclasses,
            // so a base call from an override does not loop.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_submitTransaction_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Landroid_content_ComponentName_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "submitTransaction", "(Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;Landroid/content/ComponentName;)V"), __args);
            // Both arguments are kept alive until after the call, since Java holds only their
            // handles while it runs.
            GC.KeepAlive(p0);
            GC.KeepAlive(p1);
        }

        static IntPtr id_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.checkout.dialog']/class[@name='PaymentButtonFragment']/method[@name='submitTransaction' and count(parameter)=2 and parameter[1][@type='com.oppwa.mobile.connect.service.IProviderBinder'] and parameter[2][@type='com.oppwa.mobile.connect.checkout.meta.CheckoutSettings']]"
        [Register("submitTransaction", "(Lcom/oppwa/mobile/connect/service/IProviderBinder;Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V", "GetSubmitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_Handler")]
        public virtual unsafe void SubmitTransaction(global::Com.Oppwa.Mobile.Connect.Service.IProviderBinder p0, global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutSettings p1)
        {
            // This overload puts the binder first and the settings second; its signature string
            // must keep that order to find the right Java method.
            if (id_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ == IntPtr.Zero)
                id_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_ = JNIEnv.GetMethodID(class_ref, "submitTransaction", "(Lcom/oppwa/mobile/connect/service/IProviderBinder;Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V");

            // Two slots in signature order: binder at index 0, settings at index 1; swapping them
            // would hand Java arguments of the wrong types.
            JValue* __args = stackalloc JValue[2];
            __args[0] = new JValue(p0);
            __args[1] = new JValue(p1);
            // Same threshold dispatch as the other overloads; the nonvirtual branch looks its
            // method ID up again on each call.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_submitTransaction_Lcom_oppwa_mobile_connect_service_IProviderBinder_Lcom_oppwa_mobile_connect_checkout_meta_CheckoutSettings_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "submitTransaction", "(Lcom/oppwa/mobile/connect/service/IProviderBinder;Lcom/oppwa/mobile/connect/checkout/meta/CheckoutSettings;)V"), __args);
            // The binder and the settings both stay reachable until Java has returned.
            GC.KeepAlive(p0);
            GC.KeepAlive(p1);
        }
    }
}
