/*
 * Draws two wing meshes for a player by appending two TriangleMesh sprites to the sprite leaser.
 * Each wing is simulated as a GenericBodyPart pulled toward a point beside the body. The expected
 * order is: construct, then InitSprites to record where the sprites start and add them to a
 * container, then Update each tick and DrawSprites each frame. Update moves the wing points and
 * eases the colour toward the target set by SetColor. DrawSprites applies the shader parameters
 * once materials exist, orders the sprites by facing and motion, and rebuilds each mesh as a strip
 * from a root near the body to the wing point.
 */
using MoreSlugcats;
using RWCustom;
using System;
using UnityEngine;

namespace Morske.Hooks {
  internal class PlayerGraphicsModule {
    /// <summary>
    /// Sideways offset the leading wing is pulled to at full motion.
    /// </summary>
    public const float WingWidth = 50f;

    private WeakReference<PlayerGraphics> playerRef;
    /// <summary>
    /// Stays true until both wing materials exist and have received their shader parameters, so
    /// DrawSprites keeps retrying.
    /// </summary>
    private bool isShaderDirty = true;

    private GenericBodyPart[] wings = new GenericBodyPart[2];

    private Color wingColor = Color.Lerp(Color.Lerp(Color.blue, Color.cyan, 0.5f), Color.white, 0.3f);
    private Color toWingColor = Color.Lerp(Color.Lerp(Color.blue, Color.cyan, 0.5f), Color.white, 0.3f);

    /// <summary>
    /// Starts at int.MaxValue so AddToContainer does nothing before InitSprites has appended the
    /// sprites.
    /// </summary>
    private int startIndex = int.MaxValue;

    public PlayerGraphicsModule(PlayerGraphics self) {
      playerRef = new WeakReference<PlayerGraphics>(self);
      if (PlayerHooks.TryGetModule(self.player, out PlayerModule pm)) {
        // The player module's WingColor, when present, replaces the default for both the current
        // and the target colour, so no fade happens at spawn.
        toWingColor = wingColor = pm.WingColor;
      }
      for (int i = 0; i < 2; i++) {
        // Each wing's radius of 30 later sets the mesh strip width in DrawSprites.
        wings[i] = new GenericBodyPart(self, 30f, 0.75f, 0.85f, self.player.mainBodyChunk);
      }
    }

    public void InitSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) {
      if (!playerRef.TryGetTarget(out PlayerGraphics self)) return;

      // The new sprites go after all existing ones, and their position is kept for every later
      // access.
      startIndex = sLeaser.sprites.Length;
      Array.Resize(ref sLeaser.sprites, startIndex + 2);
      for (int i = 0; i < 2; i++) {
        sLeaser.sprites[startIndex + i] = TriangleMesh.MakeLongMesh(10, false, true, "atlas-Morske/IMAGE_waterWing");
        sLeaser.sprites[startIndex + i].shader = rCam.game.rainWorld.Shaders["MorskePrudzenja.WaterWing"];
      }
      // Fresh sprites have fresh materials, so the shader parameters must be set again.
      isShaderDirty = true;
      AddToContainer(sLeaser, rCam, null);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
      if (!playerRef.TryGetTarget(out PlayerGraphics self)) return;

      if (isShaderDirty) {
        bool marked = true;
        for (int i = 0; i < 2; i++) {
          // The material may not exist until the render layer is built. A missing one leaves the
          // flag set so the next frame tries again.
          Material mat = sLeaser.sprites[startIndex + i]?._renderLayer?._meshRenderer?.material;
          if (mat == null) {
            marked = false;
            break;
          }
          mat.SetTexture("_DisplaceTex", Plugin.noiseTexture);
          mat.SetFloat("_Magnitude", 0.2f);
          mat.SetFloat("_Speed", 0.2f);
          mat.SetFloat("_Rotation", 5.33f);
          mat.SetFloat("_ScaleX", 4.67f);
          mat.SetFloat("_ScaleY", 1.35f);
        }
        if(marked) isShaderDirty = false;
      }

      // The facing direction decides which of sprites 0 and 3 each of sprites 5 and 6 is placed
      // behind.
      if (self.player.flipDirection == 1) {
        sLeaser.sprites[5].MoveBehindOtherNode(sLeaser.sprites[3]);
        sLeaser.sprites[6].MoveBehindOtherNode(sLeaser.sprites[0]);
      }
      else {
        sLeaser.sprites[5].MoveBehindOtherNode(sLeaser.sprites[0]);
        sLeaser.sprites[6].MoveBehindOtherNode(sLeaser.sprites[3]);
      }

      // Each position is interpolated from the previous ([n,1]) to the current ([n,0]) draw
      // position by timeStacker.
      Vector2 bodyPos = Vector2.Lerp(self.drawPositions[0, 1], self.drawPositions[0, 0], timeStacker);
      Vector2 hipsPos = Vector2.Lerp(self.drawPositions[1, 1], self.drawPositions[1, 0], timeStacker);
      Vector2 pos = Vector2.Lerp(self.head.lastPos, self.head.pos, timeStacker);
      // Angle from the hips to the head, clamped to -30..30 degrees.
      float fac = Mathf.Clamp(Custom.AimFromOneVectorToAnother(Vector2.zero, (pos - hipsPos).normalized), -30, 30);
      Vector2 hipsDir = Custom.DirVec(bodyPos, hipsPos);
      Vector2 perpendicular = Custom.PerpendicularVector(hipsDir);

      // Picks which wing is drawn in front of everything, while the other is placed just in front
      // of sprite 0. Wing 1 is chosen when standing with a horizontal hip speed above 1, or when
      // crawling or climbing with the angle beyond 10 degrees either way.
      int index = 0;
      if (self.player.bodyMode == Player.BodyModeIndex.Stand) {
        index = Mathf.Abs(self.player.bodyChunks[1].vel.x) > 1 ? 1 : 0;
      } else if (self.player.bodyMode == Player.BodyModeIndex.Crawl ||
        self.player.bodyMode == Player.BodyModeIndex.CorridorClimb ||
        self.player.bodyMode == Player.BodyModeIndex.ClimbIntoShortCut) {
        index = Mathf.Abs(fac) > 10 ? 1 : 0;
      }
      for (int i = 0; i < 2; i++) {
        TriangleMesh mesh = sLeaser.sprites[startIndex + i] as TriangleMesh;
        if (index == i) mesh.MoveToFront();
        else mesh.MoveInFrontOfOtherNode(sLeaser.sprites[0]);

        Vector2 wingp = Vector2.Lerp(wings[i].lastPos, wings[i].pos, timeStacker);
        // The root sits 5 units up the body from bodyPos and is shifted sideways by a quarter of
        // the wing's distance from the body. For example, a wing point 40 units away gives a
        // 10-unit shift, to opposite sides for the two wings.
        Vector2 wingRoot = bodyPos - hipsDir * 5 - perpendicular * (i == 0 ? -1 : 1) * Custom.Dist(wingp, bodyPos) / 4;
        // Each vertex pair sits at an evenly spaced fraction along the root-to-tip line, from 0 to
        // 1, and is spread rad/2 to each side. This gives a strip as wide as rad, shifted into
        // screen space by camPos.
        for (int j = 0; j < mesh.vertices.Length / 2; j++) {
          Vector2 per = Vector2.Perpendicular(Custom.DirVec(wingp, wingRoot)) * (i == 1 ? -1 : 1);
          float fac2 = Mathf.InverseLerp(0, mesh.vertices.Length / 2 - 1, j);
          mesh.MoveVertice(2 * j, Vector2.Lerp(wingRoot, wingp, fac2) - wings[i].rad / 2 * per - camPos);
          mesh.MoveVertice(2 * j + 1, Vector2.Lerp(wingRoot, wingp, fac2) + wings[i].rad / 2 * per - camPos);
        }
        mesh.color = wingColor;
        // A wing whose first and last vertices are 100 or more apart is hidden.
        mesh.isVisible = Custom.Dist(mesh.vertices[0], mesh.vertices[mesh.vertices.Length - 1]) < 100f;
      }
    }

    public void SetColor(Color color) {
      toWingColor = color;
    }

    /// <summary>
    /// Builds a new array of the current wing positions on each call.
    /// </summary>
    public Vector2[] WingsPos => new Vector2[] { wings[0].pos, wings[1].pos };

    public void Update() {
      if (!playerRef.TryGetTarget(out PlayerGraphics self)) return;

      // Moves 10% of the remaining way toward the target colour every tick.
      wingColor = Color.Lerp(wingColor, toWingColor, 0.1f);
      Vector2 bodyDir = Custom.DirVec(self.player.bodyChunks[1].pos, self.player.bodyChunks[0].pos);
      Vector2 perpendicular = Custom.PerpendicularVector(bodyDir);
      float fac = Mathf.Clamp(Custom.AimFromOneVectorToAnother(Vector2.zero, (self.head.pos - self.drawPositions[1, 0]).normalized), -30, 30);
      float facValue;
      int index = 0;
      if (self.player.bodyMode == Player.BodyModeIndex.Stand) {
        // When standing, facValue maps hip speed 0..3 to 0..1, so a speed of 1.5 gives 0.5. Here
        // the leading wing is chosen by signed velocity, not by its magnitude.
        facValue = Mathf.InverseLerp(0, 3f, Mathf.Abs(self.player.bodyChunks[1].vel.x));
        index = self.player.bodyChunks[1].vel.x > 1 ? 1 : 0;
      } else if (self.player.bodyMode == Player.BodyModeIndex.Crawl ||
      self.player.bodyMode == Player.BodyModeIndex.CorridorClimb ||
      self.player.bodyMode == Player.BodyModeIndex.ClimbIntoShortCut) {
        // When crawling or climbing, the clamped angle 0..30 maps to 0..1.
        facValue = Mathf.InverseLerp(0, 30, Mathf.Abs(fac));
        index = fac > 10 ? 1 : 0;
      }
      else facValue = 0;

      for (int i = 0; i < 2; i++) {
        wings[i].Update();
        // Pulls each wing toward a point 5 units along the body from the main chunk and offset
        // sideways. The offset goes from 33.3 at rest toward 50 for the leading wing or 16.7 for
        // the other. For example, facValue 0.5 gives 41.7 and 25.
        wings[i].ConnectToPoint(
          self.player.mainBodyChunk.pos + bodyDir * 5 + perpendicular * (i == 0 ? -1 : 1) *
          Mathf.Lerp(100 / 3f, index != i ? 100f / 6f : WingWidth, facValue),
          3f,
          false,
          0,
          Vector2.zero,
          0, 0
          );
      }
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) {
      // Skips work until InitSprites has grown the sprite array past startIndex.
      if (sLeaser.sprites.Length > startIndex) {
        // With no container given, the wings go into the Midground layer.
        if (newContatiner == null) newContatiner = rCam.ReturnFContainer("Midground");
        newContatiner.AddChild(sLeaser.sprites[startIndex]);
        newContatiner.AddChild(sLeaser.sprites[startIndex + 1]);
      }
    }
  }
}
