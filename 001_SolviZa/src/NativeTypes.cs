// The native engine's packed colour type (a 32-bit value) under the name the wrappers use.
global using ivc_color_t = System.UInt32;
