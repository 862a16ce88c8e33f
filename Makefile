# Lays out the root as Setup.exe expects beside itself: runtime/node.exe (a link to this machine's
# node) and dist/installer.mjs with its packages.
all: Setup.exe runtime/node.exe node_modules

Setup.exe: src/Setup.cs
	mcs -target:winexe -r:System.Windows.Forms -r:System.Drawing -out:$@ $<

runtime/node.exe:
	mkdir -p runtime
	ln -sf "$$(command -v node)" $@

node_modules: package-lock.json
	npm ci

test: all
	xvfb-run -a mono Setup.exe --self-test
	node --test

.PHONY: all test
