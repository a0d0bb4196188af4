namespace CyneRa.Legacy { public enum KeyCodeState { off, down, held, up } }
