// Namespace that Properties.cs names in a using directive; nothing of it is used.
namespace velnotec.mimeRia.GUIelements
{
}
