/*
 * States of a product install job, and its phases.
 */
namespace SelnoZo.Core.Install;

public enum JobState { Queued, Running, Pausing, Paused, Cancelling, Cancelled, Failed, Installed }

public enum InstallPhase { Downloading, Verifying, Installing, Finalizing }
