/*
 * A user control that creates a windowed hardware Direct3D 9 device on its own window handle. The
 * device uses a discard swap chain, presentation once per refresh and an automatic depth buffer,
 * 16-bit by default. Painting calls the OnRender subscribers. A lost device sets bReset, so a
 * later paint resets the device and runs OnInitD3DState again. StartUp must be called first; until
 * the device is created, d3dDevice is null and painting draws nothing.
 */
namespace SimpDXCtrl
{
    using System;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using System.ComponentModel;

    public class DX9WinCtrl : System.Windows.Forms.UserControl
    {
        public delegate void Render(object sender, EventArgs e);
        public delegate void InitD3DState(object sender, EventArgs e);

        private System.ComponentModel.Container components = null;
        private Microsoft.DirectX.Direct3D.DepthFormat zbuffDepth = Microsoft.DirectX.Direct3D.DepthFormat.D16;

        public int clearColor = 0;
        public Device d3dDevice = null;
        private PresentParameters d3dpp = new PresentParameters();
        private DisplayMode d3ddm;
        private bool bReset = false;

        public event Render OnRender;
        public event InitD3DState OnInitD3DState;

        public DX9WinCtrl()
        {
            InitializeComponent();
        }
        public void StartUp()
        {
            // This assignment replaces any handler added earlier. InitD3D runs it straight away,
            // so handlers added after StartUp run only on a reset.
            OnInitD3DState = new InitD3DState(defInitD3DState);
            InitD3D();
        }

        private void InitD3D()
        {
            // The back buffer uses the current desktop format of adapter 0, as windowed rendering
            // requires.
            d3ddm = Manager.Adapters[0].CurrentDisplayMode;
            d3dpp.Windowed               = true;
            d3dpp.SwapEffect             = SwapEffect.Discard;
            d3dpp.BackBufferFormat       = d3ddm.Format;
            d3dpp.PresentationInterval   = PresentInterval.One;
            d3dpp.EnableAutoDepthStencil = true;
            d3dpp.AutoDepthStencilFormat = zbuffDepth;
            try 
            {
                d3dDevice = new Device( 0,
                                        DeviceType.Hardware,
                                        this.Handle, 
                                        CreateFlags.HardwareVertexProcessing | CreateFlags.MultiThreaded,
                                        d3dpp);
            }
            catch (Exception)
            {
                // If device creation fails, d3dDevice stays null and the init callback is not
                // called.
                return;
            }
            // Calls the callback function that user declares with OnInitD3DState()
            // The user may set the render state of the device in this function
            OnInitD3DState(this, EventArgs.Empty);
        }
        
        // Callback function that does what D3D required for (re)initializes 
        // all the resources and settings the device.
        public void defInitD3DState(object sender, EventArgs e)
        {
            
        }

        // Callback function that renders scene for each frames.
        public void defRender(Object sender, EventArgs eArgs)
        {
            // The colour is an ARGB int that grows by 7 each frame, so the blue byte changes first
            // and carries over into green.
            clearColor += 7;
            d3dDevice.Clear(ClearFlags.Target, clearColor, 1.0f, 0);
            d3dDevice.Present();
        }

        /// <summary>
        /// Left empty so that WinForms does not erase the area between Direct3D frames, which would
        /// flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);

            if (d3dDevice != null)
            {
                // Takes this path after a loss was caught or the parent form was minimized.
                if (bReset == true)
                {
                    try
                    {
                        // A device that is still lost throws here, and the paint gives up until
                        // the next one.
                        d3dDevice.TestCooperativeLevel();
                    }
                    catch (DeviceLostException){return;}
                    catch (DeviceNotResetException)
                    {
                        // As on the path below, the init callback sets up render state again and
                        // the flag is cleared.
                        d3dDevice.Reset(d3dpp);
                        OnInitD3DState(this, EventArgs.Empty);
                        bReset = false;
                        return;
                    }

                    // Reached when the device reports no loss; it is reset anyway, once, and render
                    // state is set up again.
                    d3dDevice.Reset(d3dpp);
                    OnInitD3DState(this, EventArgs.Empty);
                    bReset = false;
                }

                try 
                {
                    // Throws when the device has been lost. Rendering is then skipped and the next
                    // paint resets the device.
                    d3dDevice.TestCooperativeLevel();
                    // if OnRender is registered by user than OnRender is called
                    if (OnRender != null) OnRender(d3dDevice, EventArgs.Empty);
                } 
                catch (DeviceLostException)	{ bReset = true; }
                catch (DeviceNotResetException)	{ bReset = true; }
            }
        }

        protected override void OnResize(EventArgs eIn)
		{	
            base.OnResize(eIn);
            // Minimizing the parent form marks the device for a reset on the next paint.
            if (d3dDevice != null && ParentForm != null && ParentForm.WindowState == FormWindowState.Minimized) 
                bReset = true;
		}

        #region Designer Generated

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // The device belongs to this control and is disposed together with it.
                if (d3dDevice != null)
                    d3dDevice.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion Designer Generated
        private void InitializeComponent()
        {
            this.Name = "DX9WinCtrl";
        }
        [Category("Appearance"), Description("Precision of depth buffer")]
        public DepthFormat ZbuffDepth
        {
            get
            {
                return zbuffDepth;
            }

            // d3dpp is reused, so a new depth format takes effect only at the next device creation
            // or Reset.
            set
            {
                zbuffDepth = value;
                d3dpp.EnableAutoDepthStencil = true;
                d3dpp.AutoDepthStencilFormat = zbuffDepth;
            }
        }
    }
}
