// Files that use SDK names without importing IDTechSDK (WaveFrames, the joined 002 files, PrinoLor) see them through this.
global using IDTechSDK;
