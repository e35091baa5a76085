/*
 * Delegates for topic value changes keyed by string, and for simple notifications.
 */
namespace VelneDex.Utils
{
    internal delegate void TopicChangeCallback(string topicKey, object topicValue);
    internal delegate void SimpleCallback();
}
