/*
 * Holds one shared set of Prism CompositeCommand objects for application-wide actions, and exposes
 * each of them again as an instance property so XAML can bind buttons to them. Modules register
 * their own child commands into these static fields, and a bound control then calls Execute or
 * CanExecute on the composite, which passes the call on to the registered children. Composites
 * built with true pay attention to IActiveAware children. One example is
 * CoordinatorDelegateCommand, whose IsActive follows its coordinator, so only the view whose
 * coordinator is currently active gets to handle the action.
 */
using Microsoft.Practices.Prism.Commands;

namespace Infrastructure.Commands
{
    /// <summary>
    /// Each field is created once, when the class is first used. After that, every module and every
    /// proxy that reads a given field gets the same CompositeCommand instance, so a command
    /// registered in one place is seen everywhere.
    /// </summary>
    public static class GlobalCommands
    {
        /// <summary>
        /// Passing true turns on activity monitoring, so only registered children that report
        /// themselves as active take part. For example, suppose two views each register an open
        /// handler and only one coordinator is active. Execute then runs just that handler. If no
        /// registered child is active, CanExecute returns false and any bound button is disabled.
        /// </summary>
        public static CompositeCommand CommandOpen = new CompositeCommand( true );
        public static CompositeCommand CommandOpenLoggedData = new CompositeCommand(true);
        public static CompositeCommand CommandOpenSignals = new CompositeCommand(true);
        public static CompositeCommand CommandSaveAs = new CompositeCommand(true);
        public static CompositeCommand CommandSave = new CompositeCommand( true );
        /// <summary>
        /// The parameterless constructor leaves monitoring off, so every registered child is asked,
        /// whether it is active or not. Execute runs all of them, and CanExecute is true only when
        /// each child can execute and at least one child is registered.
        /// </summary>
        public static CompositeCommand CommandSaveAll = new CompositeCommand();
        public static CompositeCommand CommandSaveSignalsAs = new CompositeCommand(true);
        
        /// <summary>
        /// Unmonitored like SaveAll, so every registered handler runs when this is executed, not
        /// just the one belonging to the active view.
        /// </summary>
        public static CompositeCommand CommandResetToDefaults = new CompositeCommand();

        public static CompositeCommand CommandCleanupFiles = new CompositeCommand();

        /// <summary>
        /// Exit and ForceExit are separate composites, so a handler registered on one is never
        /// reached by executing the other.
        /// </summary>
        public static CompositeCommand CommandExit = new CompositeCommand();

        public static CompositeCommand CommandForceExit = new CompositeCommand();

        public static CompositeCommand CommandHelp = new CompositeCommand();

        public static CompositeCommand CommandUpgrade = new CompositeCommand();

        public static CompositeCommand CommandAbout = new CompositeCommand();

        public static CompositeCommand CommandActivateArenaView = new CompositeCommand();

        public static CompositeCommand CommandCloseView = new CompositeCommand();

        public static CompositeCommand CommandFillDeviceModes = new CompositeCommand();

        public static CompositeCommand CommandStartSelectedArena = new CompositeCommand();

        /// <summary>
        /// Monitored, so with several views open this reaches only the handler of the active one.
        /// </summary>
        public static CompositeCommand CommandJumpToCursor = new CompositeCommand( true );

        public static CompositeCommand CommandZoom = new CompositeCommand( true );

        public static CompositeCommand CommandCapture = new CompositeCommand( true );

        /// <summary>
        /// The two level commands are independent composites and share no handlers unless a module
        /// registers the same command in both.
        /// </summary>
        public static CompositeCommand CommandLevel1 = new CompositeCommand(true);
        public static CompositeCommand CommandLevel2 = new CompositeCommand(true);

        /// <summary>
        /// The three channel-change composites are monitored, which keeps edits going only to the
        /// active view's handlers.
        /// </summary>
        public static CompositeCommand CommandDigitalChannelEdgeChange = new CompositeCommand(true);
        public static CompositeCommand CommandDigitalChannelPatternChange = new CompositeCommand(true);
        public static CompositeCommand CommandDigitalChannelColorChange = new CompositeCommand(true);



        /// <summary>
        /// Add and remove are separate monitored composites. A view has to register with each one
        /// it wants to handle.
        /// </summary>
        public static CompositeCommand CommandAddDigitalChannel = new CompositeCommand(true);
        public static CompositeCommand CommandRemoveDigitalChannel = new CompositeCommand(true);

        public static CompositeCommand CommandRemoveInterpreter = new CompositeCommand(true);


        public static CompositeCommand CommandResetToDefaultsDigitalChannels = new CompositeCommand(true);

        public static CompositeCommand CommandMoveUpDigitalChannel = new CompositeCommand(true);
        public static CompositeCommand CommandMoveDownDigitalChannel = new CompositeCommand(true);

        /// <summary>
        /// New, Edit and Add for interpreters are three distinct composites, each monitored on its
        /// own.
        /// </summary>
        public static CompositeCommand CommandNewDigitalChannelInterpreter = new CompositeCommand(true);
        public static CompositeCommand CommandEditDigitalChannelInterpreter = new CompositeCommand(true);
        public static CompositeCommand CommandAddDigitalChannelInterpreter = new CompositeCommand(true);
        
        /// <summary>
        /// Unmonitored, unlike the other interpreter commands above, so every registered handler is
        /// invoked whatever its active state.
        /// </summary>
        public static CompositeCommand CommandEditInterpreterDialog = new CompositeCommand();

        /// <summary>
        /// Monitored, so the active view alone answers cursor selection.
        /// </summary>
        public static CompositeCommand CommandSelectCursor = new CompositeCommand(true);

        public static CompositeCommand CommandSelectCursorUnit = new CompositeCommand(true);

        
        /// <summary>
        /// The service, database and language composites below are unmonitored, so each registered
        /// handler runs on every Execute.
        /// </summary>
        public static CompositeCommand CommandServiceInfo = new CompositeCommand();
        public static CompositeCommand CommandServiceTest = new CompositeCommand();
        public static CompositeCommand CommandServiceUpgrade = new CompositeCommand();

        public static CompositeCommand CommandDataBaseService = new CompositeCommand();
        public static CompositeCommand CommandAdminDataBaseService = new CompositeCommand();

        /// <summary>
        /// Monitored, like the capture and zoom commands, so only the active view's handler runs.
        /// </summary>
        public static CompositeCommand CommandTriggerSetup = new CompositeCommand(true);

        public static CompositeCommand CommandVibro = new CompositeCommand(true);

        public static CompositeCommand CommandLanguage = new CompositeCommand();

        /// <summary>
        /// The last shared composite. The proxy below exposes it through a getter of the same name.
        /// </summary>
        public static CompositeCommand CommandJumpToInterpretedResult = new CompositeCommand(true);
       
    }

    /// <summary>
    /// Needed to pass to XAML to bind  buttons to CompositeCommands
    /// </summary>
    public class GlobalCommandsProxy
    {
        /// <summary>
        /// A plain settable string. None of the command getters in this class read it.
        /// </summary>
        public string Try{ get; set; }

        /// <summary>
        /// Each getter reads the static field on every call and returns that same shared instance.
        /// A binding against a proxy object therefore reaches the same composite that modules
        /// register into, and there is no per-proxy copy of any command.
        /// </summary>
        public CompositeCommand CommandOpen
        {
            get { return GlobalCommands.CommandOpen; }
        }
        public CompositeCommand CommandOpenLoggedData
        {
            get { return GlobalCommands.CommandOpenLoggedData; }
        }

        /// <summary>
        /// Written across several lines but does the same as the other getters: it returns the
        /// shared static composite.
        /// </summary>
        public CompositeCommand CommandOpenSignals
        {
            get {
                return GlobalCommands.CommandOpenSignals;
            }
        }

        public CompositeCommand CommandSaveAs
        {
            get { return GlobalCommands.CommandSaveAs; }
        }

        public CompositeCommand CommandSave
        {
            get { return GlobalCommands.CommandSave; }
        }

        public CompositeCommand CommandSaveAll
        {
            get { return GlobalCommands.CommandSaveAll; }
        }

        public CompositeCommand CommandSaveSignalsAs
        {
            get { return GlobalCommands.CommandSaveSignalsAs; }
        }


        /// <summary>
        /// The property names match the static field names one to one, so a binding path written
        /// against the proxy uses the same name as the field in GlobalCommands.
        /// </summary>
        public CompositeCommand CommandResetToDefaults
        {
            get { return GlobalCommands.CommandResetToDefaults; }
        }

        public CompositeCommand CommandCleanupFiles
        {
            get { return GlobalCommands.CommandCleanupFiles; }
        }

        public CompositeCommand CommandExit
        {
            get { return GlobalCommands.CommandExit; }
        }

        public CompositeCommand CommandForceExit
        {
            get { return GlobalCommands.CommandForceExit; }
        }

        public CompositeCommand CommandHelp
        {
            get { return GlobalCommands.CommandHelp; }
        }

        public CompositeCommand CommandUpgrade
        {
            get { return GlobalCommands.CommandUpgrade; }
        }

        public CompositeCommand CommandAbout
        {
            get { return GlobalCommands.CommandAbout; }
        }

        public CompositeCommand CommandActivateArenaView
        {
            get { return GlobalCommands.CommandActivateArenaView; }
        }

        public CompositeCommand CommandCloseView
        {
            get { return GlobalCommands.CommandCloseView; }
        }

        public CompositeCommand CommandFillDeviceModes
        {
            get { return GlobalCommands.CommandFillDeviceModes; }
        }

        public CompositeCommand CommandStartSelectedArena
        {
            get { return GlobalCommands.CommandStartSelectedArena; }
        }


        public CompositeCommand CommandJumpToCursor
        {
            get { return GlobalCommands.CommandJumpToCursor; }
        }

        public CompositeCommand CommandZoom
        {
            get { return GlobalCommands.CommandZoom; }
        }

        public CompositeCommand CommandCapture
        {
            get { return GlobalCommands.CommandCapture; }
        }

        public CompositeCommand CommandLevel1
        {
            get { return GlobalCommands.CommandLevel1; }
        }

        public CompositeCommand CommandLevel2
        {
            get { return GlobalCommands.CommandLevel2; }
        }
        /// <summary>
        /// Returns the monitored channel-change composite, so a button bound here is enabled only
        /// while an active view has a registered child that can execute.
        /// </summary>
        public CompositeCommand CommandDigitalChannelEdgeChange
        {
            get { return GlobalCommands.CommandDigitalChannelEdgeChange; }
        }

        public CompositeCommand CommandDigitalChannelPatternChange
        {
            get { return GlobalCommands.CommandDigitalChannelPatternChange; }
        }

        public CompositeCommand CommandDigitalChannelColorChange
        {
            get { return GlobalCommands.CommandDigitalChannelColorChange; }
        }



        public CompositeCommand CommandAddDigitalChannel
        {
            get { return GlobalCommands.CommandAddDigitalChannel; }
        }
        public CompositeCommand CommandRemoveDigitalChannel
        {
            get { return GlobalCommands.CommandRemoveDigitalChannel; }
        }
        public CompositeCommand CommandRemoveInterpreter
        {
            get { return GlobalCommands.CommandRemoveInterpreter; }
        }


        /// <summary>
        /// Returns the shared monitored composite. A bound button stays disabled until some active
        /// view registers a child command on it.
        /// </summary>
        public CompositeCommand CommandResetToDefaultsDigitalChannels
        {
            get { return GlobalCommands.CommandResetToDefaultsDigitalChannels; }
        }

        public CompositeCommand CommandMoveUpDigitalChannel
        {
            get { return GlobalCommands.CommandMoveUpDigitalChannel; }
        }

        public CompositeCommand CommandMoveDownDigitalChannel
        {
            get { return GlobalCommands.CommandMoveDownDigitalChannel; }
        }


        public CompositeCommand CommandNewDigitalChannelInterpreter
        {
            get { return GlobalCommands.CommandNewDigitalChannelInterpreter; }
        }

        public CompositeCommand CommandEditDigitalChannelInterpreter
        {
            get { return GlobalCommands.CommandEditDigitalChannelInterpreter; }
        }

        public CompositeCommand CommandAddDigitalChannelInterpreter
        {
            get { return GlobalCommands.CommandAddDigitalChannelInterpreter; }
        }

        public CompositeCommand CommandSelectCursor
        {
            get { return GlobalCommands.CommandSelectCursor; }
        }

        public CompositeCommand CommandSelectCursorUnit
        {
            get { return GlobalCommands.CommandSelectCursorUnit; }
        }



        /// <summary>
        /// The properties are independent of each other, so their order here does not need to match
        /// the order of the static fields.
        /// </summary>
        public CompositeCommand CommandEditInterpreterDialog
        {
            get { return GlobalCommands.CommandEditInterpreterDialog; }
        }


        public CompositeCommand CommandServiceInfo
        {
            get { return GlobalCommands.CommandServiceInfo; }
        }

        public CompositeCommand CommandServiceTest
        {
            get { return GlobalCommands.CommandServiceTest; }
        }

        public CompositeCommand CommandServiceUpgrade
        {
            get { return GlobalCommands.CommandServiceUpgrade; }
        }

        /// <summary>
        /// Returns the shared unmonitored composite, so a button bound here is enabled when every
        /// registered child can execute, whatever the active view.
        /// </summary>
        public CompositeCommand CommandDataBaseService
        {
            get { return GlobalCommands.CommandDataBaseService; }
        }

        public CompositeCommand CommandAdminDataBaseService
        {
            get { return GlobalCommands.CommandAdminDataBaseService; }
        }

        public CompositeCommand CommandTriggerSetup
        {
            get { return GlobalCommands.CommandTriggerSetup; }
        }

        public CompositeCommand CommandVibro
        {
            get { return GlobalCommands.CommandVibro; }
        }

        public CompositeCommand CommandLanguage
        {
            get { return GlobalCommands.CommandLanguage; }
        }

        public CompositeCommand CommandJumpToInterpretedResult
        {
            // The last proxy property. Any new static command needs a matching getter here before
            // XAML can bind to it through the proxy.
            get { return GlobalCommands.CommandJumpToInterpretedResult; }
        }

    }
}
