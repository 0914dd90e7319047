using PixelCrushers.DialogueSystem;
