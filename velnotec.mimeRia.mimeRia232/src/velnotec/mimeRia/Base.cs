// Named by the usings of the controller, service and configuration program; nothing in it is used.
namespace velnotec.mimeRia.Base { internal static class Namespace { } }
