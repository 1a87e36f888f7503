/*
 * Holds the state of a heightmap editor window and builds that window from saved settings. The
 * constructor stores a default for each missing setting key and then reads the values back: into
 * menu check marks, option fields and the window's place and size. It then creates the keyboard
 * timer, the font managers, the undo and redo lists and the object selection list, and finally
 * calls CreateHeightmap for a 256x256 map. The fields below are shared state for Direct3D
 * rendering, DirectInput keyboard polling, terrain tools and object tools. Any member that reads
 * this state relies on the constructor having filled it.
 */
namespace HeightmapEditor {
    using System;
    using System.Windows.Forms;
    using System.Collections;
    using System.ComponentModel;
    using System.Resources;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Threading;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using Microsoft.DirectX.DirectInput;

    #region HeightmapEditor class

    public partial class HeightmapEditor : System.Windows.Forms.Form {

        #region Components

        /// <summary>
        /// keyboard_timer is created with this container. Disposing the container therefore
        /// disposes the timer along with it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #region UI Components

        private System.Windows.Forms.StatusBar status_bar;
        private System.Windows.Forms.StatusBarPanel status_bar_status;
        private System.Windows.Forms.MainMenu main_menu;
        private System.Windows.Forms.MenuItem file_menu;
        private System.Windows.Forms.MenuItem file_menu_new;
        private System.Windows.Forms.MenuItem file_menu_open;
        private System.Windows.Forms.MenuItem file_menu_save;
        private System.Windows.Forms.MenuItem file_menu_saveas;
        private System.Windows.Forms.MenuItem file_menu_exit;
        private System.Windows.Forms.MenuItem editor_menu_seperator0;
        private System.Windows.Forms.MenuItem help_menu;
        private System.Windows.Forms.MenuItem help_menu_about;
        private System.Windows.Forms.MenuItem help_menu_seperator0;
        private System.Windows.Forms.MenuItem help_menu_adapterinfo;
        private System.Windows.Forms.ImageList toolbar_image_list;
        private System.Windows.Forms.ToolBar toolbar;
        private System.Windows.Forms.ToolBarButton toolbar_new;
        private System.Windows.Forms.ToolBarButton toolbar_open;
        private System.Windows.Forms.ToolBarButton toolbar_save;
        private System.Windows.Forms.ToolBarButton toolbar_seperator0;
        private System.Windows.Forms.ToolBarButton toolbar_seperator1;
        private System.Windows.Forms.ToolBarButton toolbar_undo;
        private System.Windows.Forms.ToolBarButton toolbar_redo;
        /// <summary>
        /// The menu items are named by the numbers 1 to 10, 15, 20, 25 and 50. The constructor
        /// calls update_size_context once radius_factor and increment_factor are both 1.
        /// </summary>
        private System.Windows.Forms.ContextMenu size_context_menu;
        private System.Windows.Forms.MenuItem size_context_1;
        private System.Windows.Forms.MenuItem size_context_2;
        private System.Windows.Forms.MenuItem size_context_3;
        private System.Windows.Forms.MenuItem size_context_4;
        private System.Windows.Forms.MenuItem size_context_5;
        private System.Windows.Forms.MenuItem size_context_6;
        private System.Windows.Forms.MenuItem size_context_7;
        private System.Windows.Forms.MenuItem size_context_8;
        private System.Windows.Forms.MenuItem size_context_9;
        private System.Windows.Forms.MenuItem size_context_10;
        private System.Windows.Forms.MenuItem size_context_15;
        private System.Windows.Forms.MenuItem size_context_20;
        private System.Windows.Forms.MenuItem size_context_25;
        private System.Windows.Forms.MenuItem size_context_50;
        private System.Windows.Forms.MenuItem mode_context_textured;
        private System.Windows.Forms.MenuItem mode_context_wireframe;
        private System.Windows.Forms.MenuItem terrain_context_raise;
        private System.Windows.Forms.MenuItem terrain_context_lower;
        private System.Windows.Forms.MenuItem terrain_context_smooth;
        private System.Windows.Forms.MenuItem terrain_context_fractal;
        private System.Windows.Forms.MenuItem terrain_context_roughen;
        private System.Windows.Forms.MenuItem file_menu_seperator0;
        private System.Windows.Forms.MenuItem file_menu_seperator_2;
        private System.Windows.Forms.MenuItem file_menu_seperator1;
        private System.Windows.Forms.MenuItem file_menu_import;
        private System.Windows.Forms.MenuItem file_menu_import_8bitraw;
        private System.Windows.Forms.MenuItem file_menu_import_bitmap;
        private System.Windows.Forms.MenuItem editor_menu_seperator1;
        private System.Windows.Forms.MenuItem map_menu;
        private System.Windows.Forms.MenuItem map_menu_terrain;
        private System.Windows.Forms.MenuItem edit_menu;
        private System.Windows.Forms.MenuItem edit_menu_undo;
        private System.Windows.Forms.MenuItem edit_menu_redo;
        private System.Windows.Forms.MenuItem edit_menu_goto;
        private System.Windows.Forms.MenuItem edit_menu_refresh_resources;
        private System.Windows.Forms.MenuItem options_program;
        private System.Windows.Forms.MenuItem options_menu_autosmooth;
        private System.Windows.Forms.MenuItem options_menu_rendering_water;
        private System.Windows.Forms.MenuItem options_menu_osd;
        private System.Windows.Forms.MenuItem options_menu_osd_position;
        private System.Windows.Forms.MenuItem options_menu_osd_framerate;
        private System.Windows.Forms.MenuItem options_menu_osd_tool;
        private System.Windows.Forms.MenuItem options_menu;
        private System.Windows.Forms.ContextMenu terrain_context_menu;
        private System.Windows.Forms.MenuItem terrain_context_sharpen;
        private System.Windows.Forms.MenuItem options_menu_objects;
        private System.Windows.Forms.MenuItem options_menu_objects_static;
        private System.Windows.Forms.MenuItem options_menu_objects_seperator0;
        private System.Windows.Forms.MenuItem options_menu_objects_gametype;
        /// <summary>
        /// These three items sit beside game_type, which defaults to "conquest". The constructor
        /// calls update_gametype_menu right after game_type is read.
        /// </summary>
        private System.Windows.Forms.MenuItem options_menu_objects_gametype_conquest;
        private System.Windows.Forms.MenuItem options_menu_objects_gametype_ctf;
        private System.Windows.Forms.MenuItem options_menu_objects_gametype_tdm;
        private System.Windows.Forms.MenuItem options_menu_objects_soldiers;
        private System.Windows.Forms.MenuItem options_menu_objects_controlpoints;
        private System.Windows.Forms.MenuItem options_menu_objects_spawns;
        private System.Windows.Forms.ToolBarButton toolbar_seperator3;
        private System.Windows.Forms.ToolBarButton toolbar_render_mode;
        private System.Windows.Forms.ContextMenu render_mode_context_menu;
        private System.Windows.Forms.MenuItem options_menu_osd_mode;
        private System.Windows.Forms.ToolBar terrain_toolbar;
        private System.Windows.Forms.ToolBar objects_toolbar;
        private System.Windows.Forms.ToolBarButton toolbar_terrain_mode;
        private System.Windows.Forms.ToolBarButton toolbar_object_mode;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_increase;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_decrease;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_smooth;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_sharpen;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_flatten;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_roughen;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_allterrain;
        private System.Windows.Forms.ToolBarButton objects_toolbar_position;
        private System.Windows.Forms.ToolBarButton objects_toolbar_rotation;
        private System.Windows.Forms.ToolBarButton objects_toolbar_scale;
        private System.Windows.Forms.ToolBarButton objects_toolbar_info;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_info;
        private System.Windows.Forms.ToolBarButton objects_toolbar_add;
        private System.Windows.Forms.ToolBarButton objects_toolbar_remove;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_seperator1;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_seperator2;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_size;
        private System.Windows.Forms.ToolBarButton objects_toolbar_seperator2;
        private System.Windows.Forms.ToolBarButton objects_toolbar_seperator0;
        private System.Windows.Forms.ContextMenu object_mode_context;
        private System.Windows.Forms.MenuItem object_mode_context_static;
        private System.Windows.Forms.MenuItem object_mode_context_spawn;
        private System.Windows.Forms.MenuItem object_mode_context_soldier;
        private System.Windows.Forms.MenuItem object_mode_context_control;
        private System.Windows.Forms.ToolBarButton objects_toolbar_mode;
        private System.Windows.Forms.ToolBarButton objects_toolbar_manual;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_vertex;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_setheight;
        private System.Windows.Forms.ToolBarButton objects_toolbar_clone;
        private System.Windows.Forms.ToolBarButton objects_toolbar_selector;
        private System.Windows.Forms.ToolBarButton objects_toolbar_seperator1;
        private System.Windows.Forms.ToolBarButton objects_toolbar_seperator3;
        private System.Windows.Forms.ToolBarButton terrain_toolbar_seperator3;
        private System.Windows.Forms.ToolBarButton objects_toolbar_seperator4;
        private System.Windows.Forms.MenuItem terrain_context_flatten;
        #endregion

        #region Direct3D Components

        /// <summary>
        /// The constructor never assigns this field, so it is null for the whole time the
        /// constructor runs.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Device rendering_device;
        private PresentParameters present_parameters;

        /// <summary>
        /// pause, device_lost and do_resize are not set in the constructor, so they start as false.
        /// </summary>
        private bool pause;
        private bool device_lost;
        private bool do_resize;

        // TERRAIN VARIABLES
        private FillMode terrain_fill_mode;
        /// <summary>
        /// The buffer, index, update-flag and texture arrays for the terrain are two-dimensional.
        /// Each slot holds its own Direct3D resource or flag.
        /// </summary>
        private VertexBuffer[,] terrain_vertex_buffer;
        private IndexBuffer[,] terrain_index_buffer;
        /// <summary>
        /// A jagged array: each [,] slot holds its own short index array. Short indices limit each
        /// buffer to 32767 addressable vertices.
        /// </summary>
        private short[,][] indices;
        private bool[,] terrain_vertex_buffer_updates;
        private Texture[,] terrain_textures;
        private Texture detail_texture, default_texture, object_texture;
        private VertexBuffer water_vertex_buffer;
        private Texture water_texture;
        private float water_texture_position;
        /// <summary>
        /// The constructor sets buffer_size to 4096. It leaves num_buffers at 0.
        /// </summary>
        private int num_buffers, buffer_size;

        // OBJECT VARIABLES
            // STATIC OBJECTS
        private VertexBuffer[] object_static_vertex_buffer;
        /// <summary>
        /// Each static-object entry has two index buffers and two matching short arrays, kept in
        /// parallel by array position.
        /// </summary>
        private IndexBuffer[] object_static_index_buffer, object_static_texture_index_buffer;
        private short[][] object_static_indices, object_static_texture_indices;
        private int[] num_static_boxes;
        private int num_static_detailed;
            // SPAWN POINTS
        private VertexBuffer object_spawn_vertex_buffer;
        private IndexBuffer object_spawn_index_buffer, object_spawn_texture_index_buffer;
        private short[] object_spawn_indices, object_spawn_texture_indices;
        private int num_spawn_boxes;
            // CONTROL POINTS
        private VertexBuffer object_control_vertex_buffer;
        private IndexBuffer object_control_index_buffer;
        private short[] object_control_indices;
        private int num_control_boxes;
            // SOLDIER OBJECTS
        private VertexBuffer object_soldier_vertex_buffer;
        private IndexBuffer object_soldier_index_buffer, object_soldier_texture_index_buffer;
        private short[] object_soldier_indices, object_soldier_texture_indices;
        private int num_soldier_boxes;

        private int object_render_mode;
        private BF1942ModelManager model_manager;
        private ObjectBoundingBox object_bbdata;

        private VertexBuffer selector_vertex_buffer;
        private DateTime selector_update_time;
        private int selector_visible_time;
        private int selector_x, selector_y;
        private int last_x_square, last_y_square;

        /// <summary>
        /// Both managers use Arial: the large one is bold at size 14 and the small one is regular
        /// at size 10.
        /// </summary>
        private D3DXFontManager large_font_manager, small_font_manager;
        /// <summary>
        /// Each of these four flags is read from its osd_*_checked setting. The same value is
        /// copied onto the matching Options menu item.
        /// </summary>
        private bool osd_display_position;
        private bool osd_display_framerate;
        private bool osd_display_tool;
        private bool osd_display_mode;
        private string osd_object_info;
        private int osd_object_visible_time;
        private DateTime osd_object_update_time;

        #endregion

        #region Input Components

        private long last_ticks;
        private int frames_this_second;
        private int frames_last_second;

        private Microsoft.DirectX.DirectInput.Device keyboard_device;
        /// <summary>
        /// Ticks every 10 ms once enabled. Because it is a Windows Forms timer, its Tick handler
        /// runs on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer keyboard_timer;

        private long last_edit_ticks, last_misc_ticks;

        private TerrainTool current_terrain_tool;
        private ObjectTool current_object_tool;
        private ObjectMode current_object_mode;

        #endregion

        #region Editor Components

        /// <summary>
        /// Backed by HeightmapEditor.cfg in the directory of the running assembly, not in the
        /// current working directory.
        /// </summary>
        public ConfigurationManager configuration;

        /// <summary>
        /// Both are plain ArrayLists. The Capacity of 10 set in the constructor is only a starting
        /// size and does not cap how many entries they hold.
        /// </summary>
        private ArrayList undo_manager, redo_manager;

        private BF1942Map map;
        private float clipping_range;

        private Vector3 position;
        private float viewport_horizontal;
        private float viewport_vertical;

        private bool left_mb_down;
        private int left_mouse_x, left_mouse_y;
        private bool right_mb_down;
        private int right_mouse_x, right_mouse_y;

        private bool set_undopoint;
        /// <summary>
        /// Its stored default is 5. The constructor itself does not copy the setting into this
        /// field.
        /// </summary>
        private int editing_speed;

        /// <summary>
        /// The stored defaults are Color.Black for background_color and Color.White for
        /// wireframe_color.
        /// </summary>
        private Color bg_color;
        private Color wireframe_color;
        private int solid_render_mode;
        private int lod_setting;
        /// <summary>
        /// Decimal, matching the 30m default stored under information_time.
        /// </summary>
        private decimal information_time;

        private int lod_distance_1;
        private int lod_distance_2;
        private int lod_distance_3;
        private int lod_distance_4;
        private int lod_distance_5;

        private EditorMode current_mode;

        /* TERRAIN OPERATION COMPONENTS */
        private ushort increment_factor;
        private int radius_factor;
        /// <summary>
        /// Not set in the constructor, so flatten_height_set starts false and flatten_height starts
        /// at 0.
        /// </summary>
        private bool flatten_height_set;
        private ushort flatten_height;
        private bool auto_smooth;
        private bool render_water;
        /// <summary>
        /// The stored default for falloff_factor is 3.
        /// </summary>
        private int falloff_factor;
        private Point selected_point;
        private Point start_gradient, end_gradient;

        /* OBJECT OPERATION COMPONENTS */
        private ArrayList object_selector;
        private VertexBuffer object_selector_vertex_buffer;
        private IndexBuffer object_selector_index_buffer;
        private short[] object_selector_indices;
        private int num_object_selector_boxes;
        private int object_clone_id;

        private bool shift_pressed, control_pressed, alt_pressed;

        /// <summary>
        /// Holds the string read from the game_type setting, "conquest" by default.
        /// </summary>
        private string game_type;

        /// <summary>
        /// These four are read from the display_* settings. Unlike the OSD flags, they are not
        /// copied onto menu items here; update_objects_menu is called afterwards instead.
        /// </summary>
        private bool display_static;
        private bool display_control;
        private bool display_spawns;
        private bool display_objects;

        private StringValueParser parser;

        /// <summary>
        /// Exposed read-only through ErrorMessage. The constructor does not set it, so it starts
        /// null.
        /// </summary>
        private string error_message;

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the settings (a default for each key that is missing), builds the window from
        /// them and starts on a blank 256x256 map. The Direct3D device is made later, by
        /// InitializeGraphics.
        /// </summary>
        public HeightmapEditor() {
            // The path comes from the assembly's Location, so the settings file follows the
            // executable wherever it is started from.
            configuration = new ConfigurationManager(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(HeightmapEditor).Assembly.Location), "HeightmapEditor.cfg"));
            // The casts further down unbox these values. Each stored value must therefore have
            // exactly the type given here: int, decimal, Color, bool, string or FormWindowState.
            // For example, a boxed long under form_width would make the (int) cast throw
            // InvalidCastException.
            default_setting("editing_speed", 5);
            default_setting("level_of_detail", 4);
            default_setting("solid_render_mode", 1);
            default_setting("falloff_factor", 3);
            default_setting("object_render_mode", 1);
            // The m suffix stores a decimal, so a later cast to decimal matches the
            // information_time field's type.
            default_setting("information_time", 30m);
            default_setting("background_color", Color.Black);
            default_setting("wireframe_color", Color.White);
            default_setting("osd_position_checked", true);
            default_setting("osd_framerate_checked", true);
            default_setting("osd_tool_checked", true);
            default_setting("osd_mode_checked", true);
            default_setting("auto_smooth", false);
            default_setting("display_water", false);
            default_setting("display_static", true);
            default_setting("display_spawns", true);
            default_setting("display_control", true);
            default_setting("display_objects", true);
            default_setting("game_type", "conquest");
            default_setting("form_width", 800);
            default_setting("form_height", 600);
            default_setting("form_x_position", 0);
            default_setting("form_y_position", 0);
            default_setting("form_state", FormWindowState.Normal);

            // Must come before the lines below. The menu item fields stay null until this call,
            // and setting their Checked property earlier would throw NullReferenceException.
            InitializeComponent();

            // Runs before the OSD and option flags are read. Those flags come straight from
            // configuration and do not depend on it.
            update_options();
            // The chained assignment sets the menu item's Checked first and then stores that same
            // bool in the field, so the two start out equal.
            osd_display_position = options_menu_osd_position.Checked = (bool)configuration.GetValue("osd_position_checked");
            osd_display_framerate = options_menu_osd_framerate.Checked = (bool)configuration.GetValue("osd_framerate_checked");
            osd_display_tool = options_menu_osd_tool.Checked = (bool)configuration.GetValue("osd_tool_checked");
            osd_display_mode = options_menu_osd_mode.Checked = (bool)configuration.GetValue("osd_mode_checked");
            auto_smooth = options_menu_autosmooth.Checked = (bool)configuration.GetValue("auto_smooth");
            render_water = options_menu_rendering_water.Checked = (bool)configuration.GetValue("display_water");
            display_static = (bool)configuration.GetValue("display_static");
            display_spawns = (bool)configuration.GetValue("display_spawns");
            display_control = (bool)configuration.GetValue("display_control");
            display_objects = (bool)configuration.GetValue("display_objects");
            // Runs only after all four display_* flags are assigned.
            update_objects_menu();
            game_type = (string)configuration.GetValue("game_type");
            update_gametype_menu();
            increment_factor = 1;
            radius_factor = 1;
            // At this point increment_factor and radius_factor are both 1. For example, the menu
            // would reflect a size of 1 rather than 10 or 50.
            update_size_context();

            // The saved state is read first, since each change of size or place saves it again.
            FormWindowState state = (FormWindowState)configuration.GetValue("form_state");
            // Location and Size are applied before WindowState. With the default settings this
            // gives an 800x600 window at 0,0 in the Normal state.
            Location = new Point((int)configuration.GetValue("form_x_position"), (int)configuration.GetValue("form_y_position"));
            Size = new Size((int)configuration.GetValue("form_width"), (int)configuration.GetValue("form_height"));
            WindowState = state;

            // InitializeInput enables the timer once the keyboard is acquired.
            keyboard_timer = new System.Windows.Forms.Timer(components);
            keyboard_timer.Interval = 10;
            keyboard_timer.Tick += new EventHandler(keyboard_tick);

            large_font_manager = new D3DXFontManager("Arial", FontStyle.Bold, 14);
            small_font_manager = new D3DXFontManager("Arial", FontStyle.Regular, 10);
            parser = new StringValueParser();
            undo_manager = new ArrayList();
            // This only pre-sizes the list; adding an eleventh entry grows it.
            undo_manager.Capacity = 10;
            redo_manager = new ArrayList();
            redo_manager.Capacity = 10;
            object_selector = new ArrayList();
            present_parameters = new PresentParameters();
            // Terrain starts in solid fill. Wireframe is a separate FillMode value.
            terrain_fill_mode = FillMode.Solid;
            // 4096 objects of 8 vertices each keep every vertex index within a 16-bit index.
            buffer_size = 4096;

            // Runs last, after the settings, fonts, lists, fill mode and buffer_size have all been
            // assigned. It is passed a null first argument, 256 by 256, and FileType.Raw16Bit.
            CreateHeightmap(null, 256, 256, FileType.Raw16Bit);
        }

        /// <summary>
        /// Stores value under key only when the settings do not hold the key yet.
        /// </summary>
        private void default_setting(string key, object value) {
            // Because of this check, a value already in the settings file is never replaced by the
            // default. Only missing keys get one.
            if (!configuration.Contains(key))
                configuration.SetValue(key, value);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only and with no setter, so callers can see error_message but not change it.
        /// </summary>
        public string ErrorMessage {
            get {
                return error_message;
            }
        }

        #endregion
    }

    #endregion
}
