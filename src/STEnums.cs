// Namespace named by `using STEnums;` in the game files; its enums live in the classes that use them.
namespace STEnums {}
