// Namespaces that the models and view models import and that hold no type of their own.
namespace SharedLib.Extensions { }
