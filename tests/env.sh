# The run's setup, sourced by .ci/run and by a hand run (README): device paths map to
# folders of this machine, Mono's registry lives in a folder of the run, and the device's
# HKLM\Ident key exists, as on every device.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PWD/.run/registry}"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/ident"
[ -f "$MONO_REGISTRY_PATH/LocalMachine/ident/values.xml" ] || echo '<values/>' > "$MONO_REGISTRY_PATH/LocalMachine/ident/values.xml"
