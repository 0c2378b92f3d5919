/*
 * Declares the handler signatures for position-changed and position-changing events, each taking
 * the sender and typed event args.
 */
namespace Torretec.Common.FormBuilder.CustomControls
{
	public delegate void PositionChangedEventHandler(
		object sender, PositionChangedEventArgs e);

	public delegate void PositionChangingEventHandler(
		object sender, PositionChangingEventArgs e);
}
