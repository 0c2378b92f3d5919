/*
 * Declares a managed view of a Java listener interface that is also parcelable: its one callback
 * takes a string and returns a CheckoutValidationResult. Register maps the interface to its Java
 * name and routes calls through the named invoker type.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Interop;
using Com.Oppwa.Mobile.Connect.Checkout.Meta;

namespace Com.Oppwa.Mobile.Connect.Checkout.Dialog {
	[global::Android.Runtime.Register ("com/oppwa/mobile/connect/checkout/dialog/IPaymentFormListener", "", "Com.Oppwa.Mobile.Connect.Checkout.Dialog.IPaymentFormListenerInvoker")]
	public interface IPaymentFormListener : global::Android.OS.IParcelable, IJavaObject, IDisposable, IJavaPeerable
	{
		/// <summary>
		/// The JNI signature takes one java.lang.String and returns a CheckoutValidationResult; the
		/// handler named here is looked up on the invoker type, in the listed assembly, when Java
		/// calls into a managed implementation.
		/// </summary>
		[global::Android.Runtime.Register ("onCardHolderValidate", "(Ljava/lang/String;)Lcom/oppwa/mobile/connect/checkout/meta/CheckoutValidationResult;", "GetOnCardHolderValidate_Ljava_lang_String_Handler:Com.Oppwa.Mobile.Connect.Checkout.Dialog.IPaymentFormListenerInvoker, Pridevia.PeachPayment.Android")]
		global::Com.Oppwa.Mobile.Connect.Checkout.Meta.CheckoutValidationResult OnCardHolderValidate (string p0);
	}
}
