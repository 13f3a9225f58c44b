// Files that use SDK names without importing IDTechSDK (WaveFrames, the joined PKIWeb files, PrinoLor) see them through this.
global using IDTechSDK;
