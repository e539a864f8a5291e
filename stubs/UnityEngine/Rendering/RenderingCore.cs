// Plain stand-in for Unity's core rendering types in UnityEngine.Rendering (ShadowCastingMode, CommandBuffer): the enum, and a command buffer whose commands are accepted and never run.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";
        public void Clear() { }
        public void SetRenderTarget(RenderTexture rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) { }
        public void Dispose() { }
    }
}
