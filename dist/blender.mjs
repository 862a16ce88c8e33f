// Runs Python in a fresh background Blender, with the user's own preferences and startup file.
import { execFile } from "node:child_process";

// Gives back what Blender printed (or why it could not start) and whether it exited 0.
export function runPython(blender, code) {
  return new Promise((resolve) => {
    execFile(blender, ["--background", "--python-exit-code", "1", "--python-expr", code], { maxBuffer: 64 << 20 }, (error, stdout, stderr) => {
      resolve({ ok: !error, output: stdout + stderr || (error ? error.message : "") });
    });
  });
}
