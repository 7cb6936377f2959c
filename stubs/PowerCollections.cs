// Stand-in for the PowerCollections library, which no package registry here serves.
// src/Enumerable.cs imports the namespace and calls nothing from it, so the namespace alone is enough.
namespace PowerCollections {
}
