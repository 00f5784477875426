/*
 * Prints the annotation project settings, then builds the gizmo meshes and reports the vertex and
 * triangle count of each of the four shapes.
 */
using System;
using EditorAnnotations.Runtime;

var settings = AnnotationsProjectSettings.Instance;
Console.WriteLine($"preventBuildsWithCriticalAnnotations: {settings.preventBuildsWithCriticalAnnotations}");
Console.WriteLine($"logAnnotationsInConsole: {settings.logAnnotationsInConsole}");
Console.WriteLine($"completedAnnotationOpacity: {settings.completedAnnotationOpacity}");

TextAnnotation.GizmoShapes.EnsureMeshCreation();
// Triangles holds three indices per triangle, so 36 entries print as 12 triangles.
foreach (var (name, mesh) in new[] { ("diamond", TextAnnotation.GizmoShapes.diamond), ("sphere", TextAnnotation.GizmoShapes.sphere),
    ("pointerSolid", TextAnnotation.GizmoShapes.pointerSolid), ("pointerWire", TextAnnotation.GizmoShapes.pointerWire) })
    Console.WriteLine($"{name}: {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles");
