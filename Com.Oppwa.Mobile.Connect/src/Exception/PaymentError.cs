/*
 * Lets managed code use a Java payment-error class by forwarding its members through JNI to the
 * Java object held in Handle. Managed calls work the same way each time. They look up a JNI class
 * handle and per-member method IDs once and keep them in static fields. They then pack arguments
 * into stack-allocated JValue arrays, call Java, and wrap any returned reference with
 * Java.Lang.Object.GetObject. The n_ static methods carry calls the other way: Java reaches them
 * through delegates returned by the Get...Handler methods, which are named in Register attributes,
 * when a managed subclass overrides a virtual member. The many static properties each call a
 * parameterless static Java method that returns a PaymentError object.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Com.Oppwa.Mobile.Connect.Exception
{
    /// <summary>
    /// Binds this type to the named Java class. DoNotGenerateAcw = true means no Java callable
    /// wrapper is produced for this type itself, because the Java class already exists and this
    /// type only wraps it.
    /// </summary>
    [Register("com/oppwa/mobile/connect/exception/PaymentError", DoNotGenerateAcw = true)]
    public class PaymentError : Java.Lang.Object, Android.OS.IParcelable
    {
        /// <summary>
        /// Supplies the Java class used as the target of nonvirtual calls when the instance is a
        /// managed subclass. The value is the same cached handle that class_ref returns.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        /// <summary>
        /// Each instance member compares GetType() with this value. When they are equal, the object
        /// is exactly this wrapper type, and ordinary virtual JNI dispatch is safe to use.
        /// </summary>
        protected override global::System.Type ThresholdType
        {
            get { return typeof(PaymentError); }
        }

        /// <summary>
        /// Holds the JNI field ID for the static CREATOR field. It stays IntPtr.Zero until Creator
        /// is first read, and every later read reuses it.
        /// </summary>
        static IntPtr CREATOR_jfieldId;
        /// <summary>
        /// Exposes the Java static CREATOR field, which is the Parcelable.Creator object Android
        /// uses to rebuild instances of this class from a Parcel.
        /// </summary>
        [Register("CREATOR")]
        public static Android.OS.IParcelableCreator Creator
        {
            get
            {
                // The field lookup runs only when the cached ID is still zero, so the name and
                // type-signature search happens on the first read alone.
                if (CREATOR_jfieldId == IntPtr.Zero)
                    CREATOR_jfieldId = JNIEnv.GetStaticFieldID(class_ref, "CREATOR", "Landroid/os/Parcelable$Creator;");
                // Only the ID is cached: each read fetches the field's current value again, and
                // the result arrives as a JNI local reference.
                IntPtr __ret = JNIEnv.GetStaticObjectField(class_ref, CREATOR_jfieldId);
                // TransferLocalRef hands ownership of that local reference to the wrapper, so the
                // reference is released there instead of staying in the current JNI frame.
                return global::Java.Lang.Object.GetObject<Android.OS.IParcelableCreator>(__ret, JniHandleOwnership.TransferLocalRef);
            }
        }
        /// <summary>
        /// Backing store for class_ref. FindClass fills it on first use, and every later class_ref
        /// read returns the stored handle without searching again.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref
        {
            get
            {
                // FindClass receives java_class_handle by ref. It resolves the class only while
                // that field is still zero, then stores the handle and returns it on every later
                // call.
                return JNIEnv.FindClass("com/oppwa/mobile/connect/exception/PaymentError", ref java_class_handle);
            }
        }

        /// <summary>
        /// Used when a Java object already exists and needs a managed peer. The transfer value
        /// tells the base class whether the wrapper takes over javaReference or only borrows it.
        /// </summary>
        protected PaymentError(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Cached constructor ID for the (ErrorCode, String) signature. Only the exact-type branch
        /// below uses it, because the subclass branch resolves its constructor from the managed
        /// type and the signature string.
        /// </summary>
        static IntPtr id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_;
        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/constructor[@name='PaymentError' and count(parameter)=2 and parameter[1][@type='com.oppwa.mobile.connect.exception.ErrorCode'] and parameter[2][@type='java.lang.String']]"
        [Register(".ctor", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;)V", "")]
        public unsafe PaymentError(global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode p0, string p1) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // The base call starts with no handle. If one is already set at this point, a Java
            // object is already bound to this peer, so the constructor returns instead of creating
            // a second Java object and replacing the binding.
            if (Handle != IntPtr.Zero)
                return;

            // Converts p1 into a Java string before the arguments are built. The local reference
            // is created outside the try, and the finally block deletes it on both the success and
            // the exception path.
            IntPtr native_p1 = JNIEnv.NewString(p1);
            try
            {
                // Two slots, in the order of the Java signature: the ErrorCode reference first,
                // then the string. stackalloc memory lasts only while this method runs, which is
                // enough because the JNI calls below finish before it returns.
                JValue* __args = stackalloc JValue[2];
                // A null p0 is passed to Java as a null reference instead of being dereferenced.
                __args[0] = new JValue((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)p0).Handle);
                __args[1] = new JValue(native_p1);
                // For a managed subclass, GetType() differs from PaymentError, and the Java object
                // must be an instance of that subclass's own Java class. For a managed subclass
                // named MyError, for example, the instance is created from MyError's Java type
                // rather than from class_ref.
                if (GetType() != typeof(PaymentError))
                {
                    // Creation happens in two steps. The object is allocated and its handle set on
                    // this peer before the Java constructor runs, so any call the constructor
                    // makes into overridden members can already find this managed object.
                    SetHandle(
                        global::Android.Runtime.JNIEnv.StartCreateInstance(GetType(), "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;)V", __args),
                        JniHandleOwnership.TransferLocalRef);
                    // Runs the Java constructor with the prepared arguments on the object that was
                    // allocated and bound in the previous step.
                    global::Android.Runtime.JNIEnv.FinishCreateInstance(Handle, "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;)V", __args);
                    // Returns so that the exact-type path below does not also run and create a
                    // second Java object.
                    return;
                }

                // Exact-type path: the <init> method ID is looked up on the first such
                // construction and reused after that.
                if (id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_ == IntPtr.Zero)
                    id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "<init>", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;)V");
                // Uses the same allocate, bind, then construct order as the subclass branch, but
                // targets class_ref and the cached constructor ID.
                SetHandle(
                    global::Android.Runtime.JNIEnv.StartCreateInstance(class_ref, id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_, __args),
                    JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_, __args);
            }
            finally
            {
                // Deletes the string's local reference. JNI local reference tables have limited
                // room, so releasing the reference on each call stops repeated constructions on
                // one thread from filling the table.
                JNIEnv.DeleteLocalRef(native_p1);
                // Keeps p0's managed wrapper reachable until after the JNI calls, so its Java
                // handle cannot be collected while Java is still using it.
                GC.KeepAlive(p0);
            }
        }

        /// <summary>
        /// Cached constructor ID for the (ErrorCode, String, String) signature. It is separate from
        /// the two-argument ID because JNI method IDs are tied to one exact signature.
        /// </summary>
        static IntPtr id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_Ljava_lang_String_;
        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/constructor[@name='PaymentError' and count(parameter)=3 and parameter[1][@type='com.oppwa.mobile.connect.exception.ErrorCode'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
        [Register(".ctor", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;Ljava/lang/String;)V", "")]
        public unsafe PaymentError(global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode p0, string p1, string p2) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Same guard as the two-argument constructor: if a handle is already bound, no further
            // Java object is created.
            if (Handle != IntPtr.Zero)
                return;

            // Converts the first string to a Java local reference. Both string references are
            // released together in the finally block.
            IntPtr native_p1 = JNIEnv.NewString(p1);
            // Converts the second string. If this conversion throws, the finally block has not
            // started yet, so only the first reference is affected.
            IntPtr native_p2 = JNIEnv.NewString(p2);
            try
            {
                // Three slots, in signature order: the ErrorCode reference, then p1, then p2.
                // Swapping the last two assignments would swap the two strings on the Java side
                // without any error.
                JValue* __args = stackalloc JValue[3];
                __args[0] = new JValue((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)p0).Handle);
                __args[1] = new JValue(native_p1);
                __args[2] = new JValue(native_p2);
                // A managed subclass needs an instance of its own Java type, so this branch
                // creates the object from GetType() and the three-argument signature.
                if (GetType() != typeof(PaymentError))
                {
                    // Binds the new handle before construction, for the same reason as in the
                    // two-argument constructor: callbacks from the Java constructor into overrides
                    // must find this peer.
                    SetHandle(
                        global::Android.Runtime.JNIEnv.StartCreateInstance(GetType(), "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;Ljava/lang/String;)V", __args),
                        JniHandleOwnership.TransferLocalRef);
                    // Runs the three-argument Java constructor on the object just bound.
                    global::Android.Runtime.JNIEnv.FinishCreateInstance(Handle, "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;Ljava/lang/String;)V", __args);
                    // Stops here so the base-class construction below does not also run.
                    return;
                }

                // The three-argument constructor ID is looked up once, on the first exact-type
                // construction, and kept from then on.
                if (id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
                    id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "<init>", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;Ljava/lang/String;Ljava/lang/String;)V");
                // Allocates the Java object with class_ref and the cached ID, then binds its
                // handle to this peer.
                SetHandle(
                    global::Android.Runtime.JNIEnv.StartCreateInstance(class_ref, id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_Ljava_lang_String_, __args),
                    JniHandleOwnership.TransferLocalRef);
                // Runs the Java constructor on the bound object.
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Lcom_oppwa_mobile_connect_exception_ErrorCode_Ljava_lang_String_Ljava_lang_String_, __args);
            }
            finally
            {
                // Releases the first string's local reference, whichever branch ran.
                JNIEnv.DeleteLocalRef(native_p1);
                // Releases the second string's local reference.
                JNIEnv.DeleteLocalRef(native_p2);
                // Keeps p0 alive until the Java constructor has finished using its handle.
                GC.KeepAlive(p0);
            }
        }

        /// <summary>
        /// Holds the delegate handed to Java for getErrorCode. The static field keeps it reachable
        /// for as long as Java may call through its native function pointer.
        /// </summary>
        static Delegate cb_getErrorCode;
#pragma warning disable 0169
        /// <summary>
        /// The Register attribute on the ErrorCode getter names this method. The runtime calls it
        /// by that name when it registers native methods for a managed subclass that overrides
        /// ErrorCode.
        /// </summary>
        static Delegate GetGetErrorCodeHandler()
        {
            // The delegate is created only once. JNINativeWrapper.CreateDelegate wraps
            // n_GetErrorCode so that a managed exception is passed back to Java instead of
            // crossing the JNI boundary unhandled.
            if (cb_getErrorCode == null)
                cb_getErrorCode = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetErrorCode);
            return cb_getErrorCode;
        }

        /// <summary>
        /// Entry point when Java calls getErrorCode on an instance of a managed subclass. jnienv is
        /// the calling thread's JNI environment and native__this is the Java object.
        /// </summary>
        static IntPtr n_GetErrorCode(IntPtr jnienv, IntPtr native__this)
        {
            // DoNotTransfer: the reference belongs to the Java caller's frame, so it is only
            // looked up here to find the managed peer and is not released.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Reading ErrorCode through __this runs the managed override. ToLocalJniHandle gives
            // Java a fresh local reference to the result's Java object.
            return JNIEnv.ToLocalJniHandle(__this.ErrorCode);
        }
#pragma warning restore 0169

        /// <summary>
        /// Holds the delegate used for setErrorCode, kept reachable for the same reason as
        /// cb_getErrorCode.
        /// </summary>
        static Delegate cb_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_;
#pragma warning disable 0169
        /// <summary>
        /// Named by the Register attribute on the ErrorCode setter; the runtime calls it during
        /// native-method registration for overriding subclasses.
        /// </summary>
        static Delegate GetSetErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_Handler()
        {
            // Created on first request and reused after that.
            if (cb_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_ == null)
                cb_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_);
            return cb_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_;
        }

        /// <summary>
        /// Entry point when Java calls setErrorCode on a managed subclass. native_p0 is the new
        /// ErrorCode reference passed by Java.
        /// </summary>
        static void n_SetErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            // Finds the managed peer for the Java object without taking ownership of the caller's
            // reference.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The incoming ErrorCode reference is also borrowed, so it is wrapped with
            // DoNotTransfer.
            global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode p0 = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode>(native_p0, JniHandleOwnership.DoNotTransfer);
            // Assigning through the property runs the managed override of the setter.
            __this.ErrorCode = p0;
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached method ID for getErrorCode, looked up on the first read of the property.
        /// </summary>
        static IntPtr id_getErrorCode;
        /// <summary>
        /// Cached method ID for setErrorCode, looked up on the first write.
        /// </summary>
        static IntPtr id_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_;
        /// <summary>
        /// Virtual so that managed subclasses can override it. Overrides reach Java callers through
        /// the handler methods named in the Register attributes.
        /// </summary>
        public virtual unsafe global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode ErrorCode
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getErrorCode' and count(parameter)=0]"
            [Register("getErrorCode", "()Lcom/oppwa/mobile/connect/exception/ErrorCode;", "GetGetErrorCodeHandler")]
            get
            {
                // Lazy lookup: the ID is resolved only once, against class_ref.
                if (id_getErrorCode == IntPtr.Zero)
                    id_getErrorCode = JNIEnv.GetMethodID(class_ref, "getErrorCode", "()Lcom/oppwa/mobile/connect/exception/ErrorCode;");

                // The exact type uses a virtual call. A subclass instead uses a nonvirtual call on
                // ThresholdClass, which reaches the Java base implementation directly. For
                // example, when MyError overrides ErrorCode and calls base.ErrorCode, GetType() is
                // MyError, not PaymentError, so the nonvirtual branch runs. A virtual call there
                // would go back into the override and recurse. That branch looks up its method ID
                // on every call.
                if (GetType() == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode>(JNIEnv.CallObjectMethod(Handle, id_getErrorCode), JniHandleOwnership.TransferLocalRef);
                else
                    return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.ErrorCode>(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getErrorCode", "()Lcom/oppwa/mobile/connect/exception/ErrorCode;")), JniHandleOwnership.TransferLocalRef);
            }

            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='setErrorCode' and count(parameter)=1 and parameter[1][@type='com.oppwa.mobile.connect.exception.ErrorCode']]"
            [Register("setErrorCode", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;)V", "GetSetErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_Handler")]
            set
            {
                // The setter's method ID is resolved on the first assignment and cached.
                if (id_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_ == IntPtr.Zero)
                    id_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_ = JNIEnv.GetMethodID(class_ref, "setErrorCode", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;)V");

                // One slot, holding the new ErrorCode reference.
                JValue* __args = stackalloc JValue[1];
                // Assigning null sends a null Java reference.
                __args[0] = new JValue((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object)value).Handle);
                // Uses the same choice of virtual or nonvirtual dispatch as the getter, so
                // base.ErrorCode = x inside an override reaches the Java base setter without
                // recursing.
                if (GetType() == ThresholdType)
                    JNIEnv.CallVoidMethod(Handle, id_setErrorCode_Lcom_oppwa_mobile_connect_exception_ErrorCode_, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setErrorCode", "(Lcom/oppwa/mobile/connect/exception/ErrorCode;)V"), __args);
                // Keeps the assigned wrapper alive until Java has received its handle.
                GC.KeepAlive(value);
            }
        }

        /// <summary>
        /// Delegate for getErrorInfo, stored statically so Java's native pointer stays valid.
        /// </summary>
        static Delegate cb_getErrorInfo;
#pragma warning disable 0169
        /// <summary>
        /// Named by the Register attribute on the ErrorInfo getter and called during registration
        /// for managed overrides.
        /// </summary>
        static Delegate GetGetErrorInfoHandler()
        {
            // Built once, with an exception-marshalling wrapper around n_GetErrorInfo.
            if (cb_getErrorInfo == null)
                cb_getErrorInfo = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetErrorInfo);
            return cb_getErrorInfo;
        }

        /// <summary>
        /// Called by Java when getErrorInfo runs on a managed subclass instance.
        /// </summary>
        static IntPtr n_GetErrorInfo(IntPtr jnienv, IntPtr native__this)
        {
            // Finds the managed peer while leaving the caller's reference unreleased.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The override's managed string is copied into a new Java string, and its local
            // reference is the return value.
            return JNIEnv.NewString(__this.ErrorInfo);
        }
#pragma warning restore 0169

        /// <summary>
        /// Delegate for setErrorInfo, kept reachable by this static field.
        /// </summary>
        static Delegate cb_setErrorInfo_Ljava_lang_String_;
#pragma warning disable 0169
        /// <summary>
        /// Named by the setter's Register attribute, for subclasses overriding ErrorInfo.
        /// </summary>
        static Delegate GetSetErrorInfo_Ljava_lang_String_Handler()
        {
            // Created on first request only.
            if (cb_setErrorInfo_Ljava_lang_String_ == null)
                cb_setErrorInfo_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetErrorInfo_Ljava_lang_String_);
            return cb_setErrorInfo_Ljava_lang_String_;
        }

        /// <summary>
        /// Java-to-managed entry for setErrorInfo. native_p0 is a Java string reference owned by
        /// the caller.
        /// </summary>
        static void n_SetErrorInfo_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // GetString with DoNotTransfer copies the Java string into a managed string and leaves
            // the borrowed reference for Java to release.
            string p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            // The assignment runs the managed override.
            __this.ErrorInfo = p0;
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached ID for getErrorInfo.
        /// </summary>
        static IntPtr id_getErrorInfo;
        /// <summary>
        /// Cached ID for setErrorInfo.
        /// </summary>
        static IntPtr id_setErrorInfo_Ljava_lang_String_;
        /// <summary>
        /// String property backed by Java getErrorInfo and setErrorInfo. Each read or write crosses
        /// JNI and copies the text, so no managed copy is cached.
        /// </summary>
        public virtual unsafe string ErrorInfo
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getErrorInfo' and count(parameter)=0]"
            [Register("getErrorInfo", "()Ljava/lang/String;", "GetGetErrorInfoHandler")]
            get
            {
                // The ID is looked up on first read.
                if (id_getErrorInfo == IntPtr.Zero)
                    id_getErrorInfo = JNIEnv.GetMethodID(class_ref, "getErrorInfo", "()Ljava/lang/String;");

                // GetString with TransferLocalRef converts the returned Java string to a managed
                // string and releases the local reference. Subclass instances take the nonvirtual
                // path for the same recursion reason described for ErrorCode.
                if (GetType() == ThresholdType)
                    return JNIEnv.GetString(JNIEnv.CallObjectMethod(Handle, id_getErrorInfo), JniHandleOwnership.TransferLocalRef);
                else
                    return JNIEnv.GetString(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getErrorInfo", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
            }

            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='setErrorInfo' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [Register("setErrorInfo", "(Ljava/lang/String;)V", "GetSetErrorInfo_Ljava_lang_String_Handler")]
            set
            {
                // The setter's ID is resolved on the first write.
                if (id_setErrorInfo_Ljava_lang_String_ == IntPtr.Zero)
                    id_setErrorInfo_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "setErrorInfo", "(Ljava/lang/String;)V");
                // The value becomes a Java string local reference before the try block. The
                // finally block frees it even if the Java call throws.
                IntPtr native_value = JNIEnv.NewString(value);
                try
                {
                    // A single slot holds the string reference.
                    JValue* __args = stackalloc JValue[1];
                    // Wraps the converted string reference as the one argument.
                    __args[0] = new JValue(native_value);
                    // Chooses the dispatch: virtual call for the exact type, nonvirtual call on
                    // ThresholdClass for subclasses.
                    if (GetType() == ThresholdType)
                        JNIEnv.CallVoidMethod(Handle, id_setErrorInfo_Ljava_lang_String_, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setErrorInfo", "(Ljava/lang/String;)V"), __args);
                }
                finally
                {
                    // Releases the temporary string so repeated assignments do not build up local
                    // references.
                    JNIEnv.DeleteLocalRef(native_value);
                }
            }
        }

        /// <summary>
        /// Delegate for getErrorMessage, held statically for the lifetime of its Java registration.
        /// </summary>
        static Delegate cb_getErrorMessage;
#pragma warning disable 0169
        /// <summary>
        /// Named by the ErrorMessage getter's Register attribute, for subclasses that override it.
        /// </summary>
        static Delegate GetGetErrorMessageHandler()
        {
            // Created the first time it is requested, with exception marshalling added by
            // JNINativeWrapper.
            if (cb_getErrorMessage == null)
                cb_getErrorMessage = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetErrorMessage);
            return cb_getErrorMessage;
        }

        /// <summary>
        /// Java-to-managed entry for getErrorMessage on a managed subclass.
        /// </summary>
        static IntPtr n_GetErrorMessage(IntPtr jnienv, IntPtr native__this)
        {
            // The Java this-reference is borrowed, so the lookup does not take ownership.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Returns a new Java string built from the override's result.
            return JNIEnv.NewString(__this.ErrorMessage);
        }
#pragma warning restore 0169

        /// <summary>
        /// Delegate for setErrorMessage, kept reachable by the static field.
        /// </summary>
        static Delegate cb_setErrorMessage_Ljava_lang_String_;
#pragma warning disable 0169
        /// <summary>
        /// Named by the ErrorMessage setter's Register attribute.
        /// </summary>
        static Delegate GetSetErrorMessage_Ljava_lang_String_Handler()
        {
            // Built once and reused for every later registration request.
            if (cb_setErrorMessage_Ljava_lang_String_ == null)
                cb_setErrorMessage_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetErrorMessage_Ljava_lang_String_);
            return cb_setErrorMessage_Ljava_lang_String_;
        }

        /// <summary>
        /// Java-to-managed entry for setErrorMessage.
        /// </summary>
        static void n_SetErrorMessage_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            // Resolves the managed peer from the borrowed this-reference.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Copies the borrowed Java string into managed memory without releasing it.
            string p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            // The assignment runs the managed override.
            __this.ErrorMessage = p0;
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached ID for getErrorMessage.
        /// </summary>
        static IntPtr id_getErrorMessage;
        /// <summary>
        /// Cached ID for setErrorMessage.
        /// </summary>
        static IntPtr id_setErrorMessage_Ljava_lang_String_;
        /// <summary>
        /// Text property backed by Java getErrorMessage and setErrorMessage; it follows the same
        /// pattern as ErrorInfo.
        /// </summary>
        public virtual unsafe string ErrorMessage
        {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getErrorMessage' and count(parameter)=0]"
            [Register("getErrorMessage", "()Ljava/lang/String;", "GetGetErrorMessageHandler")]
            get
            {
                // The lookup runs on first read only.
                if (id_getErrorMessage == IntPtr.Zero)
                    id_getErrorMessage = JNIEnv.GetMethodID(class_ref, "getErrorMessage", "()Ljava/lang/String;");

                // The returned Java string is copied and its local reference released. A subclass
                // calls the Java base getter nonvirtually so that a base call from an override
                // does not loop.
                if (GetType() == ThresholdType)
                    return JNIEnv.GetString(JNIEnv.CallObjectMethod(Handle, id_getErrorMessage), JniHandleOwnership.TransferLocalRef);
                else
                    return JNIEnv.GetString(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getErrorMessage", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
            }

            // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='setErrorMessage' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [Register("setErrorMessage", "(Ljava/lang/String;)V", "GetSetErrorMessage_Ljava_lang_String_Handler")]
            set
            {
                // Resolved on the first write.
                if (id_setErrorMessage_Ljava_lang_String_ == IntPtr.Zero)
                    id_setErrorMessage_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "setErrorMessage", "(Ljava/lang/String;)V");
                // Converts the value to a Java string whose local reference is freed in finally.
                IntPtr native_value = JNIEnv.NewString(value);
                try
                {
                    // One argument slot for the setter.
                    JValue* __args = stackalloc JValue[1];
                    // Stores the string reference in that slot.
                    __args[0] = new JValue(native_value);
                    // Virtual dispatch for the exact type, nonvirtual dispatch for subclasses.
                    if (GetType() == ThresholdType)
                        JNIEnv.CallVoidMethod(Handle, id_setErrorMessage_Ljava_lang_String_, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setErrorMessage", "(Ljava/lang/String;)V"), __args);
                }
                finally
                {
                    // Frees the temporary Java string.
                    JNIEnv.DeleteLocalRef(native_value);
                }
            }
        }

        /// <summary>
        /// Cached static method ID for this getter. Static Java methods cannot be overridden from
        /// managed code, so no callback delegate exists for this property or for the similar ones
        /// that follow.
        /// </summary>
        static IntPtr id_getNoAvailablePaymentMethodsError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getNoAvailablePaymentMethodsError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError NoAvailablePaymentMethodsError
        {
            // The third Register argument is empty because no handler method is needed for a
            // static member.
            [Register("getNoAvailablePaymentMethodsError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // GetStaticMethodID is used because the Java method is static. A name or signature
                // that does not match the Java class makes this lookup fail.
                if (id_getNoAvailablePaymentMethodsError == IntPtr.Zero)
                    id_getNoAvailablePaymentMethodsError = JNIEnv.GetStaticMethodID(class_ref, "getNoAvailablePaymentMethodsError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls the static Java method on class_ref with no receiver and wraps the
                // returned reference, taking over its local reference. Every read makes a new JNI
                // call.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getNoAvailablePaymentMethodsError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for the Java getter behind PaymentMethodNotAvailableError, cached on
        /// first read.
        /// </summary>
        static IntPtr id_getPaymentMethodNotAvailableError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentMethodNotAvailableError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentMethodNotAvailableError
        {
            [Register("getPaymentMethodNotAvailableError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved only once, against the cached class handle.
                if (id_getPaymentMethodNotAvailableError == IntPtr.Zero)
                    id_getPaymentMethodNotAvailableError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentMethodNotAvailableError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // The wrapper owns the returned local reference, so the caller does not release
                // anything.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentMethodNotAvailableError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for the static Java getter behind
        /// PaymentParamsBankAccountBankCodeInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankAccountBankCodeInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankAccountBankCodeInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankAccountBankCodeInvalidError
        {
            [Register("getPaymentParamsBankAccountBankCodeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // The ID is looked up the first time this property is read.
                if (id_getPaymentParamsBankAccountBankCodeInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankAccountBankCodeInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankAccountBankCodeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls the static method and wraps the result. The property holds no managed
                // copy, so it calls Java again on every read.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankAccountBankCodeInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for the getter behind PaymentParamsBankAccountBicInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankAccountBicInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankAccountBicInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankAccountBicInvalidError
        {
            [Register("getPaymentParamsBankAccountBicInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // First read only: the name and signature must match the Java declaration exactly.
                if (id_getPaymentParamsBankAccountBicInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankAccountBicInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankAccountBicInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps whatever PaymentError reference the Java method returns.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankAccountBicInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID backing PaymentParamsBankAccountHolderInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankAccountHolderInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankAccountHolderInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankAccountHolderInvalidError
        {
            [Register("getPaymentParamsBankAccountHolderInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved once and then reused.
                if (id_getPaymentParamsBankAccountHolderInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankAccountHolderInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankAccountHolderInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // No arguments are passed, so no JValue array is allocated for this call.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankAccountHolderInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsBankAccountIbanInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankAccountIbanInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankAccountIbanInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankAccountIbanInvalidError
        {
            [Register("getPaymentParamsBankAccountIbanInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // The lookup runs only while the cached ID is zero.
                if (id_getPaymentParamsBankAccountIbanInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankAccountIbanInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankAccountIbanInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // The returned local reference becomes owned by the wrapper.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankAccountIbanInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for the getter behind PaymentParamsBankAccountNumberInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankAccountNumberInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankAccountNumberInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankAccountNumberInvalidError
        {
            [Register("getPaymentParamsBankAccountNumberInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // First-read lookup against class_ref.
                if (id_getPaymentParamsBankAccountNumberInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankAccountNumberInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankAccountNumberInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls Java statically each time the property is read.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankAccountNumberInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsBankNameInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsBankNameInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsBankNameInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsBankNameInvalidError
        {
            [Register("getPaymentParamsBankNameInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved once per process, on first access.
                if (id_getPaymentParamsBankNameInvalidError == IntPtr.Zero)
                    id_getPaymentParamsBankNameInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsBankNameInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the returned PaymentError with TransferLocalRef.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsBankNameInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID backing PaymentParamsCardBrandInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardBrandInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardBrandInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardBrandInvalidError
        {
            [Register("getPaymentParamsCardBrandInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Lazy lookup; later reads skip the search.
                if (id_getPaymentParamsCardBrandInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardBrandInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardBrandInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static call with no receiver object and no arguments.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardBrandInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsCardCvvInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardCvvInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardCvvInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardCvvInvalidError
        {
            [Register("getPaymentParamsCardCvvInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up on first read.
                if (id_getPaymentParamsCardCvvInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardCvvInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardCvvInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // The result's local reference is handed to the wrapper.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardCvvInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsCardExpiredError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardExpiredError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardExpiredError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardExpiredError
        {
            [Register("getPaymentParamsCardExpiredError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved once from the class handle.
                if (id_getPaymentParamsCardExpiredError == IntPtr.Zero)
                    id_getPaymentParamsCardExpiredError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardExpiredError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls the static getter and wraps its result.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardExpiredError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsCardHolderInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardHolderInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardHolderInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardHolderInvalidError
        {
            [Register("getPaymentParamsCardHolderInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // First-access lookup only.
                if (id_getPaymentParamsCardHolderInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardHolderInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardHolderInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // No managed caching of the returned object; each read goes to Java.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardHolderInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID backing PaymentParamsCardMonthInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardMonthInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardMonthInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardMonthInvalidError
        {
            [Register("getPaymentParamsCardMonthInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved on first read.
                if (id_getPaymentParamsCardMonthInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardMonthInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardMonthInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the returned reference, taking over its ownership.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardMonthInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsCardNumberInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardNumberInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardNumberInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardNumberInvalidError
        {
            [Register("getPaymentParamsCardNumberInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // One-time lookup while the ID is zero.
                if (id_getPaymentParamsCardNumberInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardNumberInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardNumberInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static JNI call; the wrapper releases the local reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardNumberInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsCardYearInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCardYearInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCardYearInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCardYearInvalidError
        {
            [Register("getPaymentParamsCardYearInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up the first time only.
                if (id_getPaymentParamsCardYearInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCardYearInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCardYearInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Returns the wrapped Java result.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCardYearInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsCheckoutIdInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCheckoutIdInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCheckoutIdInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCheckoutIdInvalidError
        {
            [Register("getPaymentParamsCheckoutIdInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved lazily against class_ref.
                if (id_getPaymentParamsCheckoutIdInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCheckoutIdInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCheckoutIdInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Each read makes a fresh static call.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCheckoutIdInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsCountryCodeInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsCountryCodeInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsCountryCodeInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsCountryCodeInvalidError
        {
            [Register("getPaymentParamsCountryCodeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // The lookup runs once.
                if (id_getPaymentParamsCountryCodeInvalidError == IntPtr.Zero)
                    id_getPaymentParamsCountryCodeInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsCountryCodeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the result and takes ownership of its local reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsCountryCodeInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsEmailInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsEmailInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsEmailInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsEmailInvalidError
        {
            [Register("getPaymentParamsEmailInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // First-read lookup.
                if (id_getPaymentParamsEmailInvalidError == IntPtr.Zero)
                    id_getPaymentParamsEmailInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsEmailInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static call, then wrap.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsEmailInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for the static getter behind this token-related error property.
        /// </summary>
        static IntPtr id_getPaymentParamsGooglePayTokenInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsGooglePayTokenInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsGooglePayTokenInvalidError
        {
            [Register("getPaymentParamsGooglePayTokenInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved on first access by exact name and signature.
                if (id_getPaymentParamsGooglePayTokenInvalidError == IntPtr.Zero)
                    id_getPaymentParamsGooglePayTokenInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsGooglePayTokenInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the returned PaymentError reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsGooglePayTokenInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsInvalidError
        {
            [Register("getPaymentParamsInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up once, then reused.
                if (id_getPaymentParamsInvalidError == IntPtr.Zero)
                    id_getPaymentParamsInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls Java on every read; no value is kept on the managed side.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsMobilePhoneInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsMobilePhoneInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsMobilePhoneInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsMobilePhoneInvalidError
        {
            [Register("getPaymentParamsMobilePhoneInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Lazy lookup while the ID is zero.
                if (id_getPaymentParamsMobilePhoneInvalidError == IntPtr.Zero)
                    id_getPaymentParamsMobilePhoneInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsMobilePhoneInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // The wrapper takes over the returned local reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsMobilePhoneInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsNationalIdentifierInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsNationalIdentifierInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsNationalIdentifierInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsNationalIdentifierInvalidError
        {
            [Register("getPaymentParamsNationalIdentifierInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved the first time the property is read.
                if (id_getPaymentParamsNationalIdentifierInvalidError == IntPtr.Zero)
                    id_getPaymentParamsNationalIdentifierInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsNationalIdentifierInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static call with no arguments, result wrapped.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsNationalIdentifierInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsPaymentSchemeInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsPaymentSchemeInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsPaymentSchemeInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsPaymentSchemeInvalidError
        {
            [Register("getPaymentParamsPaymentSchemeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // One-time lookup against class_ref.
                if (id_getPaymentParamsPaymentSchemeInvalidError == IntPtr.Zero)
                    id_getPaymentParamsPaymentSchemeInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsPaymentSchemeInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Returns the wrapped result of the static call.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsPaymentSchemeInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for the country-related error property declared below.
        /// </summary>
        static IntPtr id_getPaymentParamsSofortCountryInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsSofortCountryInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsSofortCountryInvalidError
        {
            [Register("getPaymentParamsSofortCountryInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up on first read.
                if (id_getPaymentParamsSofortCountryInvalidError == IntPtr.Zero)
                    id_getPaymentParamsSofortCountryInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsSofortCountryInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the Java result with TransferLocalRef.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsSofortCountryInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentParamsTokenInvalidError.
        /// </summary>
        static IntPtr id_getPaymentParamsTokenInvalidError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsTokenInvalidError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsTokenInvalidError
        {
            [Register("getPaymentParamsTokenInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved once.
                if (id_getPaymentParamsTokenInvalidError == IntPtr.Zero)
                    id_getPaymentParamsTokenInvalidError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsTokenInvalidError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Calls Java again on every read.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsTokenInvalidError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentParamsTokenizationUnsupportedError.
        /// </summary>
        static IntPtr id_getPaymentParamsTokenizationUnsupportedError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentParamsTokenizationUnsupportedError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentParamsTokenizationUnsupportedError
        {
            [Register("getPaymentParamsTokenizationUnsupportedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Lazy, first-read lookup.
                if (id_getPaymentParamsTokenizationUnsupportedError == IntPtr.Zero)
                    id_getPaymentParamsTokenizationUnsupportedError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentParamsTokenizationUnsupportedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // The wrapper owns the returned reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentParamsTokenizationUnsupportedError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentProviderConnectionFailureError.
        /// </summary>
        static IntPtr id_getPaymentProviderConnectionFailureError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderConnectionFailureError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentProviderConnectionFailureError
        {
            [Register("getPaymentProviderConnectionFailureError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved on first access.
                if (id_getPaymentProviderConnectionFailureError == IntPtr.Zero)
                    id_getPaymentProviderConnectionFailureError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderConnectionFailureError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static call and wrap.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderConnectionFailureError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentProviderNotInitializedError.
        /// </summary>
        static IntPtr id_getPaymentProviderNotInitializedError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderNotInitializedError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentProviderNotInitializedError
        {
            [Register("getPaymentProviderNotInitializedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up once from the cached class handle.
                if (id_getPaymentProviderNotInitializedError == IntPtr.Zero)
                    id_getPaymentProviderNotInitializedError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderNotInitializedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Each read calls the static Java getter.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderNotInitializedError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for PaymentProviderSecurityInvalidChecksumError.
        /// </summary>
        static IntPtr id_getPaymentProviderSecurityInvalidChecksumError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderSecurityInvalidChecksumError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentProviderSecurityInvalidChecksumError
        {
            [Register("getPaymentProviderSecurityInvalidChecksumError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // First-read lookup.
                if (id_getPaymentProviderSecurityInvalidChecksumError == IntPtr.Zero)
                    id_getPaymentProviderSecurityInvalidChecksumError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderSecurityInvalidChecksumError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the returned object and takes over its local reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderSecurityInvalidChecksumError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Static method ID for PaymentProviderSecuritySSLValidationError.
        /// </summary>
        static IntPtr id_getPaymentProviderSecuritySSLValidationError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderSecuritySSLValidationError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError PaymentProviderSecuritySSLValidationError
        {
            [Register("getPaymentProviderSecuritySSLValidationError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Resolved lazily.
                if (id_getPaymentProviderSecuritySSLValidationError == IntPtr.Zero)
                    id_getPaymentProviderSecuritySSLValidationError = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderSecuritySSLValidationError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Static call with the result wrapped.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderSecuritySSLValidationError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Cached ID for TransactionAbortedError, the last of the parameterless static getters.
        /// </summary>
        static IntPtr id_getTransactionAbortedError;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getTransactionAbortedError' and count(parameter)=0]"
        public static global::Com.Oppwa.Mobile.Connect.Exception.PaymentError TransactionAbortedError
        {
            [Register("getTransactionAbortedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
            get
            {
                // Looked up on first read.
                if (id_getTransactionAbortedError == IntPtr.Zero)
                    id_getTransactionAbortedError = JNIEnv.GetStaticMethodID(class_ref, "getTransactionAbortedError", "()Lcom/oppwa/mobile/connect/exception/PaymentError;");
                // Wraps the returned PaymentError reference.
                return global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getTransactionAbortedError), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Delegate for describeContents, kept reachable statically while Java holds it.
        /// </summary>
        static Delegate cb_describeContents;
#pragma warning disable 0169
        /// <summary>
        /// Named by DescribeContents' Register attribute, so subclasses that override it are
        /// registered through this method.
        /// </summary>
        static Delegate GetDescribeContentsHandler()
        {
            // Created once, wrapped for exception marshalling.
            if (cb_describeContents == null)
                cb_describeContents = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, int>)n_DescribeContents);
            return cb_describeContents;
        }

        /// <summary>
        /// Java-to-managed entry for describeContents on a managed subclass. It returns a plain
        /// int, so no reference conversion is needed.
        /// </summary>
        static int n_DescribeContents(IntPtr jnienv, IntPtr native__this)
        {
            // Finds the peer from the borrowed this-reference.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The call runs the managed override, and its int result goes straight back to Java.
            return __this.DescribeContents();
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached method ID for describeContents.
        /// </summary>
        static IntPtr id_describeContents;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='describeContents' and count(parameter)=0]"
        [Register("describeContents", "()I", "GetDescribeContentsHandler")]
        public virtual unsafe int DescribeContents()
        {
            // Resolved on the first call.
            if (id_describeContents == IntPtr.Zero)
                id_describeContents = JNIEnv.GetMethodID(class_ref, "describeContents", "()I");
            // CallIntMethod returns the Java int directly. Subclasses call the Java base version
            // nonvirtually so that base.DescribeContents() does not recurse.
            if (GetType() == ThresholdType)
                return JNIEnv.CallIntMethod(Handle, id_describeContents);
            else
                return JNIEnv.CallNonvirtualIntMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "describeContents", "()I"));
        }

        /// <summary>
        /// Cached ID for the one-string static factory exposed as a method rather than a property,
        /// because it takes an argument.
        /// </summary>
        static IntPtr id_getPaymentProviderConnectionMalformedResponseError_Ljava_lang_String_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderConnectionMalformedResponseError' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register("getPaymentProviderConnectionMalformedResponseError", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
        public static unsafe global::Com.Oppwa.Mobile.Connect.Exception.PaymentError GetPaymentProviderConnectionMalformedResponseError(string p0)
        {
            // Resolved the first time the method is called.
            if (id_getPaymentProviderConnectionMalformedResponseError_Ljava_lang_String_ == IntPtr.Zero)
                id_getPaymentProviderConnectionMalformedResponseError_Ljava_lang_String_ = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderConnectionMalformedResponseError", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/exception/PaymentError;");
            // Converts p0 into a Java string; the finally block releases it whether the call
            // returns or throws.
            IntPtr native_p0 = JNIEnv.NewString(p0);
            try
            {
                // One slot for the single string argument.
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(native_p0);
                // The result is wrapped into __ret, and ownership of its local reference is taken,
                // before the finally block deletes the argument string.
                global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderConnectionMalformedResponseError_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
                return __ret;
            }
            finally
            {
                // Frees the argument string's local reference.
                JNIEnv.DeleteLocalRef(native_p0);
            }
        }

        /// <summary>
        /// Cached ID for the other one-string static factory.
        /// </summary>
        static IntPtr id_getPaymentProviderInternalError_Ljava_lang_String_;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='getPaymentProviderInternalError' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register("getPaymentProviderInternalError", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/exception/PaymentError;", "")]
        public static unsafe global::Com.Oppwa.Mobile.Connect.Exception.PaymentError GetPaymentProviderInternalError(string p0)
        {
            // Looked up once, on the first call.
            if (id_getPaymentProviderInternalError_Ljava_lang_String_ == IntPtr.Zero)
                id_getPaymentProviderInternalError_Ljava_lang_String_ = JNIEnv.GetStaticMethodID(class_ref, "getPaymentProviderInternalError", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/exception/PaymentError;");
            // Converts the argument to a Java string local reference that is freed in finally.
            IntPtr native_p0 = JNIEnv.NewString(p0);
            try
            {
                // A single argument slot.
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(native_p0);
                // The returned PaymentError is wrapped with TransferLocalRef before the argument
                // reference is released.
                global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __ret = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(JNIEnv.CallStaticObjectMethod(class_ref, id_getPaymentProviderInternalError_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
                return __ret;
            }
            finally
            {
                // Releases the temporary string.
                JNIEnv.DeleteLocalRef(native_p0);
            }
        }

        /// <summary>
        /// Delegate for writeToParcel, held statically for Java's use.
        /// </summary>
        static Delegate cb_writeToParcel_Landroid_os_Parcel_I;
#pragma warning disable 0169
        /// <summary>
        /// Named by WriteToParcel's Register attribute, for subclasses that override it.
        /// </summary>
        static Delegate GetWriteToParcel_Landroid_os_Parcel_IHandler()
        {
            // Created on first request. The Action signature matches the Java (Parcel, int)
            // parameters plus the JNI environment and this-reference.
            if (cb_writeToParcel_Landroid_os_Parcel_I == null)
                cb_writeToParcel_Landroid_os_Parcel_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr, int>)n_WriteToParcel_Landroid_os_Parcel_I);
            return cb_writeToParcel_Landroid_os_Parcel_I;
        }

        /// <summary>
        /// Java-to-managed entry for writeToParcel on a managed subclass. native_p1 is the raw int
        /// flags value.
        /// </summary>
        static void n_WriteToParcel_Landroid_os_Parcel_I(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int native_p1)
        {
            // Finds the peer from the borrowed this-reference.
            global::Com.Oppwa.Mobile.Connect.Exception.PaymentError __this = global::Java.Lang.Object.GetObject<global::Com.Oppwa.Mobile.Connect.Exception.PaymentError>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The Parcel reference belongs to Java, so it is wrapped without taking ownership.
            global::Android.OS.Parcel p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Parcel>(native_p0, JniHandleOwnership.DoNotTransfer);
            // Casts the int to the flags enum. A C# enum cast does not check its input, so bits
            // with no named member pass through unchanged.
            global::Android.OS.ParcelableWriteFlags p1 = (global::Android.OS.ParcelableWriteFlags)native_p1;
            // Runs the managed override with the wrapped Parcel and flags.
            __this.WriteToParcel(p0, p1);
        }
#pragma warning restore 0169

        /// <summary>
        /// Cached method ID for writeToParcel.
        /// </summary>
        static IntPtr id_writeToParcel_Landroid_os_Parcel_I;
        // Metadata.xml XPath method reference: path="/api/package[@name='com.oppwa.mobile.connect.exception']/class[@name='PaymentError']/method[@name='writeToParcel' and count(parameter)=2 and parameter[1][@type='android.os.Parcel'] and parameter[2][@type='int']]"
        [Register("writeToParcel", "(Landroid/os/Parcel;I)V", "GetWriteToParcel_Landroid_os_Parcel_IHandler")]
        public virtual unsafe void WriteToParcel(global::Android.OS.Parcel p0, [global::Android.Runtime.GeneratedEnum] global::Android.OS.ParcelableWriteFlags p1)
        {
            // Resolved on the first call.
            if (id_writeToParcel_Landroid_os_Parcel_I == IntPtr.Zero)
                id_writeToParcel_Landroid_os_Parcel_I = JNIEnv.GetMethodID(class_ref, "writeToParcel", "(Landroid/os/Parcel;I)V");

            // Two slots, in signature order: the Parcel reference, then the int flags.
            JValue* __args = stackalloc JValue[2];
            __args[0] = new JValue((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)p0).Handle);
            // Converts the enum back to its int value to match the int parameter in the Java
            // signature.
            __args[1] = new JValue((int)p1);
            // Virtual call for the exact type; subclasses call the Java base writeToParcel
            // nonvirtually to avoid recursing from a base call.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_writeToParcel_Landroid_os_Parcel_I, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "writeToParcel", "(Landroid/os/Parcel;I)V"), __args);
            // Keeps the Parcel wrapper alive until Java has finished writing into it.
            GC.KeepAlive(p0);
        }
    }
}
