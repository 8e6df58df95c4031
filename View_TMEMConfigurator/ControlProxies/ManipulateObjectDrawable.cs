/*
 * Draws a row of mode buttons as Direct3D text-on-background objects placed at Position, and turns
 * mouse input into a selected Modes value. Each ButtonData holds one button's offset, glyph and
 * flags, and any real change to them marks that button dirty, which makes the whole drawable
 * dirty. The first draw with a renderer that holds nothing for this object creates one renderer
 * object per button. Later draws restyle those objects by index, in Data's order, and only while
 * something is dirty. getHit maps a point to a mode-based hit code, which the mouse handlers turn
 * back into a Modes value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.WPF.Controls;
using WDI = System.Windows.Interop;

using SmartFrame.Generic.ControlProxies;
namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies {
   public class ManipulateObjectDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest {
      /// <summary>
      /// Added to a Modes value to form a button's hit code, so a Rotate hit (enum value 3) is
      /// reported as 1003; the mouse handlers subtract it again to index Data.
      /// </summary>
      public static readonly int HitOffset = 1000;
      readonly MDXTMEMControl TMEMControl;
      /// <summary>
      /// Screen anchor of the button row; each button's own offset is added to it for drawing and
      /// hit testing.
      /// </summary>
      System.Windows.Point position;
      /// <summary>
      /// Marks exactly the matching button as pressed; each changed IsPressed dirties that button,
      /// so the next draw restyles it.
      /// </summary>
      public Modes Mode {
         get { return mode; }
         set {
            mode = value;
            foreach (ButtonData data in Data.Values) {
               data.IsPressed = data.Mode == Mode;
            }
         }
      }
      public System.Windows.Point Position {
         get { return position; }
         set {
            if (position != value) {
               position = value;
               isDirty = true;
            }
         }
      }

      /// <summary>
      /// Dirty when the own flag is set or any button has pending changes, so a hover or press
      /// change on a single button is enough to trigger UpdateButtons on the next draw.
      /// </summary>
      public override bool isDirty {
         get {
            if (!base.isDirty)
               return Data.Values.Any(a => a.IsDirty);
            return true;
         }
         set { base.isDirty = value; }
      }

      Modes mode = Modes.Edit;

      /// <summary>
      /// Enumeration order of this dictionary is used both when draw creates the renderer objects
      /// and when UpdateButtons matches them back by index, so both passes must see the same order.
      /// </summary>
      Dictionary<Modes, ButtonData> Data { get; set; } = new Dictionary<Modes, ButtonData>();

      public ManipulateObjectDrawable(MDXTMEMControl master) {
         TMEMControl = master;

         // Edit and Move start hidden and nothing in this class shows them again, so getHit
         // reports only Rotate and Resize. Setting Text marks every button dirty, so the draw
         // after creation applies UpdateButton styling.
         Data.Add(Modes.Edit, new ButtonData(Modes.Edit) {
            Text = "pen",
            Position = new PointF(0, 0),
            IsPressed = true,
            IsVisible = false
         });
         Data.Add(Modes.Move, new ButtonData(Modes.Move) {
            Text = "\uF0B2",
            Position = new PointF(30, 0),
            IsVisible = false
         });
         Data.Add(Modes.Rotate, new ButtonData(Modes.Rotate) {
            Text = "\uF2F1",
            Position = new PointF(60, 0),
         });
         Data.Add(Modes.Resize, new ButtonData(Modes.Resize) {
            Text = "\uF337 ",
            Position = new PointF(90, 0),
         });
      }
      public void draw(System.Windows.Media.DrawingContext dc) {
      }

      public void draw(Graphics graphics) {
      }

      /// <summary>
      /// Creates the button objects once and afterwards only restyles them; once the renderer holds
      /// objects for this drawable, the method returns before base.draw.
      /// </summary>
      public override void draw(IDX3DRenderer renderer) {
         if (!DX3DInitialized)
            return;
         if (renderer == null)
            return;

         if (renderer.hasAny(this)) {
            if (isDirty) {
               UpdateButtons(renderer);
               isDirty = false;
            }
            return;
         } else {
            // Each button gets its own texture and sprite from the renderer's device; pressed,
            // hidden and disabled styling is left to the next draw, because every button is still
            // dirty.
            List<IDX3DObject> buttons = new List<IDX3DObject>();

            try {
               foreach (ButtonData button in Data.Values) {
                  DX3DTextWithBackground dx3Dbutton = new DX3DTextWithBackground {
                     Center = new Vector3(0, 0, 0),
                     Color = System.Drawing.SystemColors.ButtonFace,
                     Position = new Vector3(button.Position.X + (float)Position.X, button.Position.Y + (float)Position.Y, 0),
                     Texture = new Texture(renderer.DX3Ddevice, Properties.Resources.BackgroundWhite, Usage.None, Pool.Managed),
                     Sprite = new Microsoft.DirectX.Direct3D.Sprite(renderer.DX3Ddevice),
                     Text = button.Text,
                     TextColor = Color.Black,
                     Prototype = iconFont
                  };
                  buttons.Add(dx3Dbutton);
               }
               renderer.update(this, buttons);
            } catch {
               foreach (IDX3DObject o in buttons) {
                  renderer.remove(this, o);
               }
            }
         }
         base.draw(renderer);
      }

      /// <summary>
      /// Object i from the renderer is restyled from the i-th entry of Data, stopping at the
      /// shorter list; this depends on renderer.get returning objects in the order given to
      /// renderer.update. Any exception ends the pass without being rethrown.
      /// </summary>
      private void UpdateButtons(IDX3DRenderer renderer) {
         try {
            if (renderer == null)
               return;

            List<IDX3DObject> lst = renderer.get(this);
            for (int i = 0; i < lst.Count && i < Data.Count; i++) {
               DX3DTextWithBackground dx3Dbutton = lst[i] as DX3DTextWithBackground;
               ButtonData data = Data.ElementAt(i).Value;
               UpdateButton(data, dx3Dbutton);
            }
         } catch {

         }
      }

      /// <summary>
      /// A null pair is ignored. Hidden buttons show no text on a transparent background. Enabled
      /// buttons: pressed and hovered gives Highlight, pressed alone MenuHighlight, hovered alone
      /// GradientActiveCaption, otherwise ButtonFace. Clearing IsDirty stops isDirty from
      /// requesting the same update again.
      /// </summary>
      private void UpdateButton(ButtonData data, DX3DTextWithBackground dx) {
         if (data == null || dx == null)
            return;
         dx.Position = new Vector3(data.Position.X + (float)Position.X, data.Position.Y + (float)Position.Y, 0);
         if (!data.IsVisible) {
            dx.Text = String.Empty;
            dx.Color = Color.Transparent;
         } else {
            dx.Text = data.Text;
            if (!data.IsEnabled) {
               dx.Color = System.Drawing.SystemColors.ButtonFace;
               dx.TextColor = System.Drawing.SystemColors.InactiveCaptionText;
            } else {
               dx.Color = System.Drawing.SystemColors.ButtonFace;
               dx.TextColor = System.Drawing.SystemColors.ActiveCaptionText;
               if (data.IsPressed) {
                  dx.Color = (data.IsMouseOver) ? System.Drawing.SystemColors.Highlight : System.Drawing.SystemColors.MenuHighlight;
               } else if (data.IsMouseOver) {
                  dx.Color = System.Drawing.SystemColors.GradientActiveCaption;
               }

            }
         }
         data.IsDirty = false;
      }

      /// <summary>
      /// On a hit, only the hovered button is flagged and true is returned; with no hit, every
      /// hover flag is cleared.
      /// </summary>
      public bool HandleMouseOver(System.Windows.Point at) {
         int button = getHit(at, TMEMControl);
         if(button != ControlPoint.NoHit) {
            Modes mode = (Modes)(button - HitOffset);
            Data[mode].IsMouseOver = true;
            return true;
         }
         foreach (ButtonData data in Data.Values) {
            data.IsMouseOver = false;
         }
         return false;
      }

      /// <summary>
      /// A hit on the button already pressed returns true with no change; otherwise that button
      /// becomes the only pressed one and Mode is set to match.
      /// </summary>
      public bool HandleMouseDown(System.Windows.Point at) {
         int button = getHit(at, TMEMControl);
         if (button != ControlPoint.NoHit) {
            Modes mode = (Modes)(button - HitOffset);
            ButtonData pressed = Data[mode];
            if (pressed.IsPressed) {
               return true;
            }
            pressed.IsPressed = true;
            foreach (var others in Data.Values.Where(a => a.Mode != mode)) {
               others.IsPressed = false;
            }
            Mode = mode;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Tests each button's 25 by 25 box at anchor plus offset and returns the first visible,
      /// enabled match. With Position (100, 50), the Rotate box spans X 160 to 185 and Y 50 to 75,
      /// and a point inside gives 1003. dpiScaling is not used.
      /// </summary>
      public int getHit(System.Windows.Point at, IDpiScaling dpiScaling) {
         foreach (var button in Data.Values) {
            if (CalcUtil.IsInRange<double>(at.X, button.Position.X+Position.X, button.Position.X + Position.X + 25)) {
               if (CalcUtil.IsInRange<double>(at.Y, button.Position.Y + Position.Y, button.Position.Y + Position.Y + 25)) {
                  if (button.IsEnabled && button.IsVisible) {
                     return (int)(button.Mode) + HitOffset;
                  }
               }
            }
         }
         return ControlPoint.NoHit;
      }
      #region    unused
      /// <summary>
      /// These IHitTest members throw NotSupportedException, so getHit is the only usable hit query
      /// here.
      /// </summary>
      public System.Windows.Point getHotSpot(int hitCode, out bool succeeded, IDpiScaling dpiScaling) { throw new NotSupportedException(); }
      public int getNextHit(System.Windows.Point at, IDpiScaling dpiScaling) { throw new NotSupportedException(); }
      public double getDistanceTo(System.Windows.Point at, int hitCode, IDpiScaling dpiScaling) { throw new NotSupportedException(); }
      #endregion unused

      public enum Modes {
         None,
         Edit,
         Move,
         Rotate,
         Resize
      }

      /// <summary>
      /// Shared by every instance; the button Text values are drawn with this font at size 11.
      /// </summary>
      private static readonly System.Drawing.Font iconFont = new System.Drawing.Font(ResourcesHelper.FontAwesomeSolidDrawing, 11);

      /// <summary>
      /// Each setter dirties the button only when the value actually changes; the outer isDirty
      /// polls that flag.
      /// </summary>
      class ButtonData {
         bool isDirty;
         PointF position;
         bool isPressed;
         bool isMouseOver;

         public Modes Mode { get; private set; }

         public bool IsDirty {
            get { return isDirty; }
            set { isDirty = value; }
         }
         public ButtonData(Modes mode) { Mode = mode; }
         public PointF Position {
            get { return position; }
            set {
               if (position != value) {
                  position = value;
                  IsDirty = true;
               }
            }
         }
         public string Text { 
            get { return text;} 
            set {
               if(text != value) {
                  text = value;
                  IsDirty = true;
               }
            } 
         }
         public bool IsPressed {
            get { return isPressed; }
            set {
               if (isPressed != value) {
                  isPressed = value;
                  IsDirty = true;
               }
            }
         }
         public bool IsEnabled { 
            get { return isEnabled; } 
            set {
               if (isEnabled != value) {
                  isEnabled = value;
                  IsDirty = true;
               }
            } 
         }
         public bool IsVisible {
            get { return isVisible; }
            set {
               if (isVisible != value) {
                  isVisible = value;
                  IsDirty = true;
               }
            }
         }
         public bool IsMouseOver {
            get { return isMouseOver; }
            set {
               if (isMouseOver != value) {
                  isMouseOver = value;
                  IsDirty = true;
               }
            }
         }
         string text = String.Empty;
         bool isEnabled = true;
         bool isVisible = true;
      }
   }
}
