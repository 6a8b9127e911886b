// Namespaces the partials import with "using" but take no type from.
namespace MOSSControls.Components { }
namespace MOSSControls.CustomObjects { }
namespace MOSSControls.XmlExplorer.Forms { }
namespace MOSSControls.Assets { }
namespace ObmeToWebParts { }
