using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace GenericSaveForm
{
    /// <summary>
    ///  Klasa koja naslijdjuje Splitter i odredjuje ponašanje i izgled splittera
    /// </summary>
    public class UserSplitter : Splitter
    {
        /// <summary>
        /// Čuvanje pozicije Splittera prilikom Rastezanja
        /// </summary>
        private int _Position;

        /// <summary>
        /// Positionalno pamćenje CURSORA
        /// </summary>
        private Cursor _CurrCursor = Cursors.PanWest;

        /// <summary>
        /// WindowsTimer je event koji čeka definisano vrijeme prije nego 
        /// izbaci dogadjaj
        /// </summary>
        private WinTimer _WinTimer = new WinTimer();

        /// <summary>
        /// YES - pozicija Splittera se ne pamti dok traje Restore
        /// </summary>
        private bool _DoNotChangeSavedPosition = false;

        /// <summary>
        /// Vertikalna lista slika
        /// </summary>
        private ImageList imageList_vertical;

        /// <summary>
        /// Horizontalna lista slika
        /// </summary>
        private ImageList imageList_horizontal;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Konstruktor u kojem se poziva metoda za inicijalizaciju 
        /// i unutar kojeg se kreiraju evemti _Tick i HandleCreated.
        /// Svaki puta kad se kontrola kreira HandleCreate dogadjaj se pokrece.
        /// U ovom dogadjaju se čita vrijednost SplitPosition-a koja se čuva u varijabli 
        /// _Position
        /// </summary>
        public UserSplitter()
        {
            InitializeComponent();

            this.HandleCreated += new EventHandler(UserSplitter_HandleCreated);

            // This limits flicker, because every resize invalidates the whole control and repaints
            // the grip.
            this.DoubleBuffered = true;

            _WinTimer._Tick += new TickDelegate(_WinTimer__Tick);
        }

        /// <summary>
        /// Koristi se u StateFormi
        /// </summary>
        public void SetPositionToMin()
        {
            // This collapses directly, bypassing Restore, so neither _CurrCursor nor
            // _DoNotChangeSavedPosition is set.
            SplitPosition = MinSize;
        }

        /// <summary>
        /// WinTimer raises _Tick on a thread-pool thread, because it is built on
        /// System.Threading.Timer. Invoke moves Restore onto the thread that owns the control,
        /// which Windows Forms requires before SplitPosition or Cursor can be changed.
        /// </summary>
        private void _WinTimer__Tick()
        {
            this.Invoke(new TickDelegate(() =>
            {
                Restore();
            }));
        }

        /// <summary>
        /// This runs each time the handle is created, reseeding _Position. A restore before any
        /// drag therefore still has a width to return to.
        /// </summary>
        private void UserSplitter_HandleCreated(object sender, EventArgs e)
        {
            _Position = SplitPosition;
        }

        /// <summary>
        /// Proveravanje da li je miš u oblasti Splittera
        /// </summary>
        /// <param name="y_pos">Y i X jesu pozicije mouse-a</param>
        /// <param name="x_pos"></param>
        /// <returns></returns>
        private bool isInside(int y_pos, int x_pos)
        {
            #region Proveravanje koordinata

            int middle, middle1;
            // Only DockStyle.Left counts as vertical. Every other Dock value, Right included, uses
            // the horizontal image list and tests X.
            if (this.Dock == DockStyle.Left)
            {
                middle = this.Height / 2;
                // Only the coordinate along the splitter is tested, and the bounds are strict.
                // Example: Height 300 and image height 40 give middle 150, so Y from 131 to 169 is
                // inside.
                if (y_pos > middle - imageList_vertical.ImageSize.Height / 2 && y_pos < middle + imageList_vertical.ImageSize.Height / 2)
                {
                    return true;
                }
                else
                    return false;
            }
            else
            {
                middle1 = this.Width / 2;
                if (x_pos > middle1 - imageList_horizontal.ImageSize.Width / 2 && x_pos < middle1 + imageList_horizontal.ImageSize.Width / 2)
                {
                    return true;
                }
                else
                    return false;
            }
            #endregion
        }


        /// <summary>
        /// Dogadjaj koji pokazuje da je mouse prošao preko splitter-a.
        /// Poziva se funkcija isInside kako bi se utvrdilo da li se mouse nalazi u polu umanjene slike na spliteru.
        /// Ako jeste, 
        /// ukoliko je false pamti mu se isti cursor kao i u prethodnom polju splitera,
        /// takodjer stavlja se željen oblik kursora.
        /// U slučaju da nije u oblasti umanjene slike stavlja se osnovni oblik kursora za splitter, gore-dole za vertikalni i 
        /// lijevo-desno za horizontalni split.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            // YES - mouse je u oblasti splitter-a ne mijenja se _CurrCursor samo njegov prikaz
            if (isInside(e.Y, e.X))
            {

                // At MinSize, _CurrCursor keeps its last value, which is PanEast after a collapse
                // by Restore. Otherwise it is reset to PanWest, the collapse direction.
                if (this.Dock == DockStyle.Left)
                {
                    if (!(SplitPosition == MinSize))
                        _CurrCursor = Cursors.PanWest;

                    this.Cursor = _CurrCursor;
                }
                else
                {
                    // The same rule applies here: PanNorth after a collapse by Restore, PanSouth
                    // otherwise.
                    if (!(SplitPosition == MinSize))
                        _CurrCursor = Cursors.PanSouth;

                    this.Cursor = _CurrCursor;
                }
            }
            else
            {
                // Outside the grip the standard resize cursor is shown, and _CurrCursor is not
                // touched.
                if (this.Dock == DockStyle.Left)
                {
                    // YES - mouse je izvan splitera te stoga mu ne prosljedjujemo vrijednost tacke 
                    this.Cursor = Cursors.VSplit;
                }
                else
                {
                    this.Cursor = Cursors.HSplit;
                }
            }
        }

        /// <summary>
        /// Dogadjaj kojim se zapocinje crtanje
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Image im;
            int middle, middle2;
            if (this.Dock == DockStyle.Left)
            {
                im = imageList_vertical.Images[0];

                // This centring matches isInside, so the drawn grip and the hit band line up.
                // Example: Height 300 and image height 40 put the image top at 130.
                middle = this.Height / 2 - imageList_vertical.ImageSize.Height / 2;

                if (BorderStyle == BorderStyle.FixedSingle)
                {
                    e.Graphics.DrawImage(im,
                        -1, middle);
                }
                else
                    e.Graphics.DrawImage(im,
                        -1, middle);
            }
            else
            {
                im = imageList_horizontal.Images[0];

                middle2 = this.Width / 2 - imageList_horizontal.ImageSize.Width / 2;

                if (BorderStyle == BorderStyle.FixedSingle)
                {
                    e.Graphics.DrawImage(im,
                        middle2, 0);
                }
                else
                    e.Graphics.DrawImage(im,
                        middle2, 0);
            }
        }

        /// <summary>
        /// Dogadjaj koji se poziva pri Resize-u komponente ili samim stvaranjm Splittera tj PAINT-e Splittera
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A resize otherwise repaints only newly exposed area. Invalidating the whole control
            // redraws the grip at the new centre.
            Invalidate();
        }

        /// <summary>
        /// Obavlja proces Restore-a 
        /// StateForm - kad je maximizirana kako bi se smanjio samo sidepanel a ne i Drugi dio forme
        /// </summary>
        private void Restore()
        {
            // While this flag is set, SplitterMoving returns early. That keeps the collapse to
            // MinSize from overwriting the width remembered in _Position. The flag is cleared at
            // the end.
            _DoNotChangeSavedPosition = true;

            // This is the toggle. At MinSize (0, set in InitializeComponent) the splitter goes
            // back to _Position; otherwise it collapses to MinSize. If _Position itself equals
            // MinSize, a restore leaves it collapsed. _CurrCursor is set to point the way the next
            // click will move.
            if (this.Dock == DockStyle.Left)
            {
                //vert
                if (SplitPosition == MinSize)
                {
                    SplitPosition = _Position;
                    _CurrCursor = Cursors.PanWest;
                }
                else
                {
                    SplitPosition = MinSize;
                    _CurrCursor = Cursors.PanEast;
                }
            }
            else
            {
                //horiz
                if (SplitPosition == MinSize)
                {
                    SplitPosition = _Position;
                    _CurrCursor = Cursors.PanSouth;
                }
                else
                {
                    SplitPosition = MinSize;
                    _CurrCursor = Cursors.PanNorth;
                }

            }
            _DoNotChangeSavedPosition = false;
        }

        /// <summary>
        /// Dogadjaj koji se pokrece kad je mouse preformiran sa nekittipke na njegovu neutralnu komponentu tj. NONE
        /// Poziva se dogadjaj _WinTimer.Start kad se umanji Sidepanel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserSplitter_MouseUp(object sender, MouseEventArgs e)
        {
            // The toggle does not happen here. WinTimer runs it about 50 ms later, and because
            // Invoke marshals it, it runs only after this MouseUp dispatch has returned. A second
            // click on the grip before the tick pushes the same timer back, so both clicks give a
            // single toggle.
            if (isInside(e.Y, e.X))
            {
                _WinTimer.Start();
            }
        }

        /// <summary>
        /// Ručno pomjeranje panela, kursorom miša. 
        /// Dok je _DoNotChangeSavedPosition true ne mijenja se zapamćena pozicija Splittera
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserSplitter_SplitterMoving(object sender, SplitterEventArgs e)
        {
            // True
            if (_DoNotChangeSavedPosition)
                return;

            // This is the width that the next restore from MinSize returns to.
            _Position = SplitPosition;

        }

        /// <summary>
        /// Implicitna metoda
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns both image lists, so disposing it releases them. The grip's timer
            // goes too, so a toggle still due does not call into the disposed splitter.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            _WinTimer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Implicitan metoda za inicijalizaciju
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserSplitter));
            this.imageList_vertical = new System.Windows.Forms.ImageList(this.components);
            this.imageList_horizontal = new System.Windows.Forms.ImageList(this.components);

            this.SuspendLayout();

            //
            //imageList_vertical
            //
            this.imageList_vertical.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_vertical.ImageStream")));
            this.imageList_vertical.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_vertical.Images.SetKeyName(0, "RectVertGreen.png");
            this.imageList_vertical.Images.SetKeyName(1, "VetGreen_3.png");
            this.imageList_vertical.Images.SetKeyName(2, "VetGreen_2.png");
            this.imageList_vertical.Images.SetKeyName(3, "Button2.png");

            //
            //imageList_horizontal
            //
            this.imageList_horizontal.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_horizontal.ImageStream")));
            this.imageList_horizontal.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_horizontal.Images.SetKeyName(0, "RectHorizGreen.png");
            this.imageList_horizontal.Images.SetKeyName(1, "Horiz_green_1.png");
            this.imageList_horizontal.Images.SetKeyName(2, "HorizontButton.png");

            MinSize = 0;

            this.SplitterMoving += new System.Windows.Forms.SplitterEventHandler(this.UserSplitter_SplitterMoving);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UserSplitter_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UserSplitter_MouseUp);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// WinTimer - bavi se startovanjem komponente,utvrdjivanjem vremena na koje se ona zasniva kao i samo kontrolisanje vremena
        /// za da se poziva event Tick koji je koriste u UserSplitteru!
        /// </summary>
        public class WinTimer
        {
            /// <summary>
            /// Kreiranje dogadjaja koji se poziva kad se vremenska komponenta startuje
            /// </summary>
            public event TickDelegate _Tick;

            /// <summary>
            /// Kreiranje timer-a i njegovo pokretanje od nekih pocetnih vrijednosti
            /// </summary>
            private System.Threading.Timer _Timer = null;

            /// <summary>
            /// Inicijalizacija vremena, vrijednosti mogu da se mijenjaju !
            /// </summary>
            private int Delay = 50;


            /// <summary>
            /// Metoda kojom se zaustavlja radi kontrola vremena sa start-a!
            /// </summary>
            protected void StopTimer()
            {
                if (_Timer == null)
                    return;

                _Timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            /// <summary>
            /// Koja se pokrece iz MouseUp dogadjaja! 
            /// </summary>
            public void Start()
            {
                // Due time and period are both Delay, 50 ms. The first Start creates the
                // timer, and later calls reuse it; Change postpones a pending tick.
                if (_Timer == null)
                    _Timer = new System.Threading.Timer(new TimerCallback(OnTimer), null, Delay, Delay);
                else
                    _Timer.Change(Delay, Delay);
            }


            public void Dispose()
            {
                if (_Timer != null)
                    _Timer.Dispose();
            }

            /// <summary>
            /// Javlja slanje Thick dogadjaja!
            /// </summary>
            /// <param name="state"></param>
            private void OnTimer(object state)
            {
                // Stopping first means each Start yields exactly one tick, even though a period is
                // set. _Tick runs on the thread-pool thread.
                StopTimer();
                if (_Tick != null)
                    _Tick();
            }
        }
    }
}
