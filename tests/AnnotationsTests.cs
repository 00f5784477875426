/*
 * Boots the test host, checks that the annotations settings instance exists with console logging
 * on and a completed-annotation opacity of 0.2, and checks that the sphere, diamond and solid
 * pointer gizmo meshes have geometry once their creation is requested.
 */
using EditorAnnotations.Runtime;
using Xunit;

namespace MiraRo.Tests
{
    public class AnnotationsTests
    {
        // J53: the settings come with their defaults, and the gizmo meshes are built.
        [Fact]
        public void SettingsHaveDefaultsAndGizmoMeshesAreBuilt()
        {
            TestHost.Boot();
            var settings = AnnotationsProjectSettings.Instance;
            Assert.NotNull(settings);
            Assert.True(settings.logAnnotationsInConsole);
            Assert.Equal(.2f, settings.completedAnnotationOpacity);

            TextAnnotation.GizmoShapes.EnsureMeshCreation();
            Assert.True(TextAnnotation.GizmoShapes.sphere.vertexCount > 0);
            Assert.True(TextAnnotation.GizmoShapes.diamond.triangles.Length > 0);
            Assert.True(TextAnnotation.GizmoShapes.pointerSolid.vertexCount > 0);
        }
    }
}
