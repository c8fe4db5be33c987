// Namespaces the app's files name in `using` lines that hold none of the app's types.
namespace SplineTools { }
namespace ILFinder.PartMapping { }
namespace TelretorData.Serialization.Protobuf { }
