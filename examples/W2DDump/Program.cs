/*
 * Reads a drawing with the binary or ASCII reader, which the flag picks, prints each element,
 * layer and the initial view, then groups the geometry and prints how many grouped entries result.
 */
using DWFReader;
using FileReaderBase;
using FileReaderBase.Geometry;

// W2DDump <file.w2d|file.dwf> [--ascii]: prints the elements, layers and initial view of a drawing
if (args.Length == 0)
{
	Console.WriteLine("usage: W2DDump <file.w2d|file.dwf> [--ascii]");
	return 1;
}

// The flag may sit anywhere among the arguments, but the file path is always taken from the first.
IFileReader reader = args.Contains("--ascii") ? new W2DReaderAscii() : new W2DReaderBinary();
reader.ReadFile(args[0]);

foreach (GeometryBase element in reader.Elements)
{
	string points = string.Join(" ", element.Points.Select(p => $"{p.X},{p.Y}"));
	Console.WriteLine($"{element.GeometryType} layer {element.Layer} visible {element.Visible} {points}");
}

foreach (GeometryLayer layer in reader.Layer.Values)
{
	Console.WriteLine($"Layer {layer.ID} {layer.Name}");
}

// The pattern test skips the view line when InitialView is null.
if (reader.InitialView is Rectangle view)
{
	Console.WriteLine($"View {view.Left},{view.Bottom} {view.Right},{view.Top}");
}

reader.GroupGeometry();
Console.WriteLine($"{reader.ElementsArray.Count} grouped entries");
return 0;
