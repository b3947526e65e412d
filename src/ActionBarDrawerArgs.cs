/*
 * Declares the handler signature for action bar drawer change events, taking a sender and the
 * event arguments.
 */
namespace com.lorvetec.app
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
