/*
 * Handler signature for window-docker changes, taking WindowDockerChangedEventArgs.
 */
namespace SmartFrame.Generic
{
    public delegate void WindowDockerChangedEventHandler(object sender, WindowDockerChangedEventArgs e);
}
