/*
 * Journal page that draws up to two checkpoint entries, one centred in each half of the buffer.
 * Each side draws a tilted polaroid frame, the preview at the same angle on top, the name below
 * it, and a centred row of berry icons. When a texture is missing, the frame keeps a 0.75 scale
 * and 300 height, the preview is skipped, and missing core or ghost icons reuse the strawberry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.CalnoNo;

public class OuiJournalCheckpoints : OuiJournalPage {
    private readonly CheckpointInfo left;
    private readonly CheckpointInfo right;

    public OuiJournalCheckpoints(OuiJournal journal, CheckpointInfo left, CheckpointInfo right) : base(journal) {
        PageTexture = "page";
        this.left = left;
        this.right = right;
    }

    public override void Redraw(VirtualRenderTarget buffer) {
        base.Redraw(buffer);

        float halfWidth = buffer.Width / 2f;
        DrawCheckpoint(left, halfWidth * 0.5f, halfWidth, buffer.Height);
        DrawCheckpoint(right, halfWidth * 1.5f, halfWidth, buffer.Height);
    }

    private void DrawCheckpoint(CheckpointInfo cp, float x, float halfWidth, float pageHeight) {
        // The right side is null on the last page when the entry count is odd.
        if (cp == null) return;

        bool hasPolaroid = MTN.Checkpoints.Has("polaroid");
        MTexture polaroid = hasPolaroid ? MTN.Checkpoints["polaroid"] : null;
        MTexture image = MTN.Checkpoints.Has(cp.Image) ? MTN.Checkpoints[cp.Image] : null;

        float polaroidScale = 0.75f;
        float polaroidDisplayHeight = 300f;
        if (hasPolaroid) {
            // Fits the frame to 85% of the half width or 55% of the height, whichever is smaller.
            // With a 960 half width, a 1080 height and a 600 by 700 frame, this gives min(1.36,
            // 0.849) = 0.849.
            polaroidScale = System.Math.Min((halfWidth * 0.85f) / polaroid.Width, (pageHeight * 0.55f) / polaroid.Height);
            polaroidDisplayHeight = polaroid.Height * polaroidScale;
        }

        Vector2 center = new Vector2(x, 80f + polaroidDisplayHeight / 2f) + cp.Offset;

        Draw.SpriteBatch.Begin();
        if (hasPolaroid) {
            polaroid.DrawCentered(center, Color.White, polaroidScale, cp.Rotation);
        }
        Draw.SpriteBatch.End();

        if (image != null) {
            // The preview is scaled to 720 frame-scaled units wide, whatever its own width, and
            // drawn with point sampling.
            float imageScale = polaroidScale * 720f / image.Width;
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            image.DrawCentered(center, Color.White, imageScale, cp.Rotation);
            Draw.SpriteBatch.End();
        }

        Draw.SpriteBatch.Begin();

        float textY = 80f + polaroidDisplayHeight + 50f;
        ActiveFont.Draw(cp.Name, new Vector2(x, textY), new Vector2(0.5f, 0f), Vector2.One * 1.1f, Color.Black * 0.8f);

        textY += 120f;
        MTexture strawberryTexture = GFX.Gui["collectables/strawberry"];
        MTexture coreberryTexture = GFX.Gui.Has("CalnoNo/coreberry") ? GFX.Gui["CalnoNo/coreberry"] : strawberryTexture;
        MTexture ghostberryTexture = GFX.Gui.Has("CalnoNo/ghostberry") ? GFX.Gui["CalnoNo/ghostberry"] : strawberryTexture;

        float gap = 53f;
        // Icons are 53 apart and centred on x. With 3 berries, startX is x - 53, giving x - 53, x
        // and x + 53.
        float startX = x - (cp.Berries.Count - 1) * gap / 2f;
        for (int i = 0; i < cp.Berries.Count; i++) {
            BerryInfo berry = cp.Berries[i];

            MTexture berryTexture;
            Color color;
            // Ghosts use the ghost icon at full colour. Other berries are white when collected and
            // dimmed black when not.
            if (berry.Ghost) {
                berryTexture = ghostberryTexture;
                color = Color.White;
            } else {
                berryTexture = berry.Untracked ? coreberryTexture : strawberryTexture;
                color = berry.Collected ? Color.White : Color.Black * 0.3f;
            }

            berryTexture.DrawCentered(new Vector2(startX + i * gap, textY + 25f), color, 0.5f);
        }

        Draw.SpriteBatch.End();
    }
}
